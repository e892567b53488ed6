using System;
using System.Globalization;
using Microsoft.VisualBasic;

namespace SelreRel
{
    public class ClassConvertToDuble
    {
        public static bool Tryparse(string s, ref double result)
        {
            try
            {
                double conv = ToDouble(s);
                if (double.IsNaN(conv)) return false;
                result = conv;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses as double, then narrows to float. A value beyond float range, such as 1e39,
        /// becomes infinity and is still accepted, while NaN is rejected and leaves result
        /// unchanged.
        /// </summary>
        public static bool TryparseSingle(string str, ref float result)
        {
            try
            {
                double conv = ToDouble(str);
                float c = (float)conv;
                if (float.IsNaN(c)) return false;
                result = c;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string ToDoubleToString(string str)
        {
            try
            {
                return ToString(ToDouble(str));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string ToDoubleToStringOnlyNumbers(string str)
        {
            try
            {
                double d = ToDouble(str);
                if (double.IsNaN(d)) return str;
                return ToString(d);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static float ToSingle(double d)
        {
            return (float)d;
        }

        public static float ToSingle(string str)
        {
            try
            {
                return (float)ToDouble(str);
            }
            catch (Exception)
            {
                return 0f;
            }
        }

        public static double ToDouble(string str)
        {
            try
            {
                // Example: with a ',' culture, '3.5' becomes '3,5' before parsing. If the culture
                // separator is neither ',' nor '.', the text stays empty, parsing fails and NaN is
                // returned.
                string dDestination = "";
                CultureInfo culture = My.MyProject.Application.Culture;
                if (culture.NumberFormat.NumberDecimalSeparator == ",")
                {
                    dDestination = str.Replace('.', ',');
                }
                if (culture.NumberFormat.NumberDecimalSeparator == ".")
                {
                    dDestination = str.Replace(',', '.');
                }
                double d;
                if (double.TryParse(dDestination, out d))
                {
                    return d;
                }
                return double.NaN;
            }
            catch (Exception)
            {
                // A null str throws inside Replace and ends up here as NaN.
                return double.NaN;
            }
        }

        public static string ToString(double d, string formato)
        {
            try
            {
                CultureInfo culture = My.MyProject.Application.Culture;
                string dDestination = "";
                string dSource = "";
                // A blank or whitespace-only format uses the default ToString, while a null format
                // throws at Trim and the method returns null.
                if (formato.Trim() != "")
                {
                    dSource = Strings.Format(d, formato);
                }
                else
                {
                    dSource = d.ToString();
                }
                if (culture.NumberFormat.NumberDecimalSeparator == ",")
                {
                    dDestination = dSource.Replace('.', ',');
                }
                if (culture.NumberFormat.NumberDecimalSeparator == ".")
                {
                    dDestination = dSource.Replace(',', '.');
                }
                return dSource;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string ToString(double d)
        {
            try
            {
                CultureInfo culture = My.MyProject.Application.Culture;
                string dDestination = "";
                string dSource = "";
                dSource = d.ToString();
                if (culture.NumberFormat.NumberDecimalSeparator == ",")
                {
                    dDestination = dSource.Replace('.', ',');
                }
                if (culture.NumberFormat.NumberDecimalSeparator == ".")
                {
                    dDestination = dSource.Replace(',', '.');
                }
                return dSource;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
