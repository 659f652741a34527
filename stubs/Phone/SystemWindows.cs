/*
 * Stand-in for the phone (Windows Phone 7.1 / Silverlight): the few System.Windows types that the
 * app's UI-free code touches. The phone's UI thread is one thread of the Dispatcher's own that
 * runs the queued actions in order.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace System.Windows
{
    public class Deployment
    {
        private static readonly Deployment current = new Deployment();
        private readonly Threading.Dispatcher dispatcher = new Threading.Dispatcher();

        public static Deployment Current
        {
            get { return current; }
        }

        public Threading.Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
    }

    public class DependencyProperty
    {
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public void SetValue(DependencyProperty property, object value)
        {
            values[property] = value;
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public Dispatcher()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            queue.Add(() => method.DynamicInvoke(args));
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color color = new Color();
            color.A = a;
            color.R = r;
            color.G = g;
            color.B = b;
            return color;
        }
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    // 不解码图片: 只记下来源, 以及 PNG 头里的宽高 (SetSource 像解码一样读完整个流)
    public class BitmapImage
    {
        public Uri UriSource { get; set; }
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>
        /// Only a PNG gets a size here: for any other stream, JPEG included, PixelWidth and
        /// PixelHeight stay 0. Silverlight decodes JPEG and PNG and reports their real size.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            MemoryStream image = new MemoryStream();
            streamSource.CopyTo(image);
            byte[] bytes = image.ToArray();
            if (bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                PixelWidth = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16));
                PixelHeight = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20));
            }
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        /// <summary>
        /// Nothing sets Content in this stub, so it is always null. In Silverlight it holds the
        /// object navigated to.
        /// </summary>
        public object Content { get; private set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.IO.IsolatedStorage
{
    // 设置只存在内存里
    public class IsolatedStorageSettings
    {
        private static readonly IsolatedStorageSettings applicationSettings = new IsolatedStorageSettings();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings; }
        }

        public object this[string key]
        {
            get
            {
                lock (values)
                {
                    return values[key];
                }
            }
            set
            {
                lock (values)
                {
                    values[key] = value;
                }
            }
        }

        public bool Contains(string key)
        {
            lock (values)
            {
                return values.ContainsKey(key);
            }
        }

        public bool Remove(string key)
        {
            lock (values)
            {
                return values.Remove(key);
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (values)
            {
                object stored;
                if (values.TryGetValue(key, out stored))
                {
                    value = (T)stored;
                    return true;
                }
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// Save does nothing in this stub. On the phone it writes the settings to isolated storage
        /// so they survive a restart.
        /// </summary>
        public void Save()
        {
        }
    }
}
