/*
 * Shows a post's twitter_create_time or a message's message_time, the item's age in seconds, as
 * the text under it: "刚刚" under a minute, then minutes, hours and days ago.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Pelretix.Converters
{
    public class TwitterCreateTime2String : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long seconds;
            if (value == null || !long.TryParse(value.ToString(), out seconds))
            {
                return value == null ? string.Empty : value.ToString();
            }
            if (seconds < 60)
            {
                return "刚刚";
            }
            if (seconds < 3600)
            {
                return seconds / 60 + "分钟前";
            }
            if (seconds < 86400)
            {
                return seconds / 3600 + "小时前";
            }
            return seconds / 86400 + "天前";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
