/*
 * Base view model that lets subclasses raise PropertyChanged from a lambda such as () => Title
 * instead of a string name.
 */
using System;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using Pelretix.Utils;

namespace Pelretix.ViewModel
{
    public class ViewModel : ViewModelBase
    {
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            string propertyName = PropertySupport.ExtractPropertyName<T>(propertyExpression);
            this.RaisePropertyChanged(propertyName);
        }
    }
}
