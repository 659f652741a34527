/*
 * Renders a string with inline <atme...> and <topic...> tags into this rich text box as one
 * paragraph of bold runs, replacing earlier content. Text between tags keeps the default color;
 * each mention becomes a colored @ run, and each topic a differently colored run wrapped in #.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;

namespace Pelretix.UserControls
{
    public class AtTextBox : RichTextBox
    {

        private const int text_size = 20;
        public void setTextStr(string text)
        {
            this.Blocks.Clear();
            Regex reg = new Regex(@"<atme[A-Za-z0-9_/|' 一-龥]+>|<topic[A-Za-z0-9_/|' 一-龥]+>");
            Paragraph ph = new Paragraph();
            // p marks where the last consumed text ended; any gap before the next match is emitted
            // as a plain run.
            int p = 0;
            foreach (Match m in reg.Matches(text))
            {
                if (p < m.Index)
                {
                    string ss = text.Substring(p, m.Index - p);
                    Bold run = new Bold();
                    run.FontSize = text_size;
                    run.Inlines.Add(new Run { Text = ss });
                    ph.Inlines.Add(run);
                }

                Bold r = new Bold()
                {
                };
                string s = text.Substring(m.Index, m.Length);
                if (s.StartsWith("<atme"))
                {
                    // Removes the six characters from < through the character after atme, plus the
                    // closing >; e.g. "<atme bob>" gives "@bob".
                    s = "@" + s.Substring(6, s.Length - 6 - 1);
                    r.Foreground = new SolidColorBrush { Color = Color.FromArgb(255, 255, 20, 147) };
                }
                else
                {
                    // Same for topics with a seven-character prefix; e.g. "<topic x>" gives "#x#".
                    s = "#" + s.Substring(7, s.Length - 7 - 1) + "#";
                    r.Foreground = new SolidColorBrush { Color = Color.FromArgb(255, 255, 102, 153) };
                }
                r.FontSize = text_size;

                r.Inlines.Add(new Run { Text = s });
                ph.Inlines.Add(r);
                p = m.Index + m.Length;

            }

            // Emits the text after the last tag, or the whole text when nothing matched; an empty
            // string yields an empty paragraph.
            if (p < text.Length)
            {
                string last_str = text.Substring(p, text.Length - p);
                Bold bd = new Bold();
                bd.FontSize = text_size;
                bd.Inlines.Add(new Run { Text = last_str });
                ph.Inlines.Add(bd);
            }
            this.Blocks.Add(ph);

        }
    }
}
