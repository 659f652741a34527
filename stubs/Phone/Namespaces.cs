/*
 * Stand-in for the phone (Windows Phone 7.1 / Silverlight): namespaces that the app's UI-free
 * files only import. They hold nothing here.
 */
namespace System.Windows.Controls { }
namespace System.Windows.Ink { }
namespace System.Windows.Media.Animation { }
namespace System.Windows.Resources { }
