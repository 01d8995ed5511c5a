/*
 * Converts an object to and from a line-based text form by reflection. Write puts out "Name:
 * value" for each property. An array property gets a header line "Name: " followed by one line per
 * element, taken from the element's ToString. Read does the reverse. Header lines set scalar
 * properties through Convert.ChangeType and select the current array property. Other lines are
 * split on " - " into element properties and collected, and they are flushed into the array when
 * the next header or the end of input is reached. Any failure comes out as an Exception with the
 * message "fmtErr".
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace ТаблоКонфигуратор
{
    public class Serializer
    {
        private const string postfix = ": ";
        private const string arrSep = " - ";

        /// <summary>
        /// Properties are written in the order GetProperties returns them. A null property value
        /// throws, because GetType is called on it.
        /// </summary>
        public void Write(TextWriter tw, object o)
        {
            var t = o.GetType();
            var ps = t.GetProperties();

            foreach (var p in ps)
            {
                if (p.GetValue(o, null).GetType().IsArray)
                {
                    tw.WriteLine(p.Name + postfix);
                    // Each element goes on its own line. An empty array writes a blank line, which
                    // Read drops.
                    tw.WriteLine(string.Join(Environment.NewLine, (object[])p.GetValue(o, null)));
                }
                else
                    tw.WriteLine(p.Name + postfix + p.GetValue(o, null).ToString());
            }
        }

        public object Read(TextReader tr, Type t)
        {
            // The target type needs a public parameterless constructor.
            var result = t.GetConstructor(Type.EmptyTypes).Invoke(null);

            System.Reflection.PropertyInfo pi = null;

            try
            {
                // The input is split on both CR and LF with empty entries removed, so CRLF pairs
                // and blank lines disappear.
                var lines = tr.ReadToEnd().Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var list = new List<object>();
                bool arrayRead = false;
                for (int i = 0; i < lines.Length; ++i)
                {
                    var l = lines[i];
                    // A header is any line containing ": ". Element lines must avoid it, as "14:05
                    // - 12 - 3.5л" does.
                    if (l.Contains(postfix))
                    {
                        // A new header ends the previous array section, so its collected elements
                        // are stored before pi moves on.
                        if (list.Count > 0)
                        {
                            var items = (object[])Array.CreateInstance(pi.PropertyType.GetElementType(), list.Count);
                            list.CopyTo(items);
                            pi.SetValue(result, items, null);
                            list.Clear();
                            arrayRead = true;
                        }

                        var parts = l.Split(new[] { postfix }, StringSplitOptions.None);
                        pi = t.GetProperty(parts[0]);
                        // An unknown name leaves pi null and throws, which becomes fmtErr. An
                        // array header only selects pi for the element lines that follow.
                        if (!pi.PropertyType.IsArray)
                        {
                            pi.SetValue(result, Convert.ChangeType(parts[1], pi.PropertyType), null);
                        }
                    }
                    else
                    {
                        // An element line before any header has a null pi, which throws and
                        // becomes fmtErr.
                        if (pi.PropertyType.IsArray)
                        {
                            // Strips the "л" suffix that ТарЗначение.ToString adds. A line without
                            // it throws, which becomes fmtErr.
                            l = l.Remove(l.IndexOf("л"),1);

                            // The first '.' or ',' is replaced with the current culture's
                            // separator, so a value written under another locale still parses. For
                            // example, "14:05 - 12 - 3.5" becomes "14:05 - 12 - 3,5" under a comma
                            // culture.
                            int pos = l.IndexOfAny(new[] { '.', ',' });
                            if (pos > -1)
                            {
                                l = l.Remove(pos, 1);
                                l = l.Insert(pos, System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                            }

                            var sl = l.Split(new[] { arrSep }, StringSplitOptions.None);
                            var arrT = pi.PropertyType.GetElementType();
                            
                            var item = arrT.GetConstructor(Type.EmptyTypes).Invoke(null);
                            var fs = item.GetType().GetProperties();

                            // Parts are matched by position to the element's properties. Extra
                            // parts are ignored, and missing ones leave the property's default.
                            var min = sl.Length > fs.Length ? fs.Length : sl.Length;

                            for(int j = 0; j < min; j++)
                            {
                                fs[j].SetValue(item, Convert.ChangeType(sl[j], fs[j].PropertyType), null);
                            }
                            list.Add(item);
                        }
                    }
                }
                // Stores the last array section. Input that never filled an array is rejected,
                // even when every scalar line parsed.
                if(list.Count > 0)
                {
                    var arr = (object[])Array.CreateInstance(pi.PropertyType.GetElementType(), list.Count);
                    list.CopyTo(arr);
                    pi.SetValue(result, arr, null);
                }
                else if (!arrayRead)
                {
                    throw new Exception("fmtErr");
                }
            }
            catch
            {
                // Any error, including a conversion failure, is replaced by the same message, and
                // the original exception is dropped.
                throw new Exception("fmtErr");
            }

            return result;
        }
    }
}
