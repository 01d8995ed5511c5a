/*
 * Holds a device's settings plus a table of timed points, shaped for Serializer. Its public
 * properties become "Name: value" lines, and ТарТаблица becomes one line per ТарЗначение through
 * that type's ToString, which Serializer.Read parses back. The string and date fields start
 * non-null, so Serializer.Write does not meet a null value.
 */
using System;
using System.Collections.Generic;

namespace ТаблоКонфигуратор
{
    [Serializable]
    public class TarData
    {
        public DateTime Дата
        {
            get
            {
                return datetime;
            }
            set
            {
                datetime = value;
            }
        }
        public string ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        public string Версия
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }
        public sbyte Температура
        {
            get
            {
                return t;
            }
            set
            {
                t = value;
            }
        }
        public byte Адрес
        {
            get
            {
                return adr;
            }
            set
            {
                adr = value;
            }
        }
        public UInt32 Автовыдача
        {
            get
            {
                return autosend;
            }
            set
            {
                autosend = value;
            }
        }
        public UInt32 Фильтрация
        {
            get
            {
                return filtr;
            }
            set
            {
                filtr = value;
            }
        }

        /// <summary>
        /// The getter returns a fresh array each time, so replacing slots in it leaves the table
        /// unchanged. The items themselves are shared, though. The setter replaces the whole
        /// contents, and a null value makes AddRange throw.
        /// </summary>
        public ТарЗначение[] ТарТаблица
        {
            get
            {
                return tartabel.ToArray();
            }
            set
            {
                tartabel.Clear();
                tartabel.AddRange(value);
            }
        }
        /// <summary>
        /// A new instance reports address 255 until it is set.
        /// </summary>
        byte adr = 255;
        string version = string.Empty;
        string id = string.Empty;
        DateTime datetime = DateTime.Now;
        sbyte t;
        UInt32 autosend;
        UInt32 filtr;
        List<ТарЗначение> tartabel = new List<ТарЗначение>();

        /// <summary>
        /// Appends without sorting or checking for duplicates.
        /// </summary>
        public void AddTarPoint(DateTime dt, UInt16 nn, float vv)
        {
            var val = new ТарЗначение();
            val.Время = dt;
            val.N = nn;
            val.V = vv;
            tartabel.Add(val);
        }
    }

    /// <summary>
    /// Serializer.Read assigns the parts of a line by position to these properties, so their order
    /// has to match the order in ToString.
    /// </summary>
    [Serializable]
    public class ТарЗначение
    {
        DateTime datetime = DateTime.Now;
        UInt16 n;
        float v;
        public DateTime Время
        {
            get
            {
                return datetime;
            }
            set
            {
                datetime = value;
            }
        }
        public UInt16 N
        {
            get
            {
                return n;
            }
            set
            {
                n = value;
            }
        }
        public float V
        {
            get
            {
                return v;
            }
            set
            {
                v = value;
            }
        }

        /// <summary>
        /// Gives, for example, "14:05 - 12 - 3.5л" for N=12 and V=3.5, with V in the current
        /// culture. Only hours and minutes are kept, so seconds and the date are lost when the text
        /// is read back.
        /// </summary>
        public override string ToString()
        {
            return Время.ToString("HH:mm") + " - " + N + " - " + V.ToString() + "л";
        }
    }
}
