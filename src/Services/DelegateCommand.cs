/*
 * Extends MvvmLight's RelayCommand with parameterless CanExecute and Execute overloads, each
 * forwarding a null parameter to the base ICommand methods, so callers need not pass one.
 */
using System;
using GalaSoft.MvvmLight.Command;

namespace Pelretix.Services
{
    public class DelegateCommand:RelayCommand
    {
        public DelegateCommand(Action execute)
            : base(execute)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
            : base(execute, canExecute) { }

        public bool CanExecute()
        {
            return base.CanExecute(null);
        }

        public void Execute()
        {
            base.Execute(null);
        }
    }
}
