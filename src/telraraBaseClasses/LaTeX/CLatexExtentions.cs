using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using telrara.Properties;
using LaTeX.Html;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LaTeX
{
    /// <summary>
    /// Класс ковертации строк в LaTeX-формат
    /// </summary>
    public static class CLatexExtentions
    {
        #region Экспериментальное
        private static readonly Dictionary<char, char> SuperscriptMap = new Dictionary<char, char>
        {
            { '⁻', '-' },
            { '⁰', '0' },
            { '¹', '1' },
            { '²', '2' },
            { '³', '3' },
            { '⁴', '4' },
            { '⁵', '5' },
            { '⁶', '6' },
            { '⁷', '7' },
            { '⁸', '8' },
            { '⁹', '9' }
        };

        public static string ToLatexEquationString(this string me)
        {
            if (string.IsNullOrEmpty(me))
                return me;

            StringBuilder sb = new StringBuilder(me.Length * 2);
            bool inSup = false;

            foreach (char c in me)
            {
                if (SuperscriptMap.TryGetValue(c, out char normal))
                {
                    if (!inSup)
                    {
                        sb.Append("^{");
                        inSup = true;
                    }
                    sb.Append(normal);
                }
                else
                {
                    if (inSup)
                    {
                        sb.Append('}');
                        inSup = false;
                    }
                    if(c == '·')
                        sb.Append(@"\cdot ");
                    else if(c == ',')
                        sb.Append("{,}");
                    else
                        sb.Append(c);
                }
            }

            if (inSup)
                sb.Append('}');

            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// Конвертация числа в строку LaTeX с явным заданием формата.
        /// ВАЖНО! При задании формата с экспонентой ("e+"),
        /// долждна быть обязательно задана точность более двух
        /// символов после разделительного знака.
        /// </summary>

        public static string ToStringExToLatex(this double value, string format)
        {
            return value.ToStringEx(format).ToLatexEquationString();
        }

        /// <summary>
        /// Конвертация числа в строку LaTeX с явным заданием формата.
        /// ВАЖНО! При задании формата с экспонентой ("e+"),
        /// долждна быть обязательно задана точность более двух
        /// символов после разделительного знака
        /// </summary>
        /// <param name="me"></param>
        /// <param name="format"></param>
        /// <param name="str"></param>

        public static void ToLatexString(this double me, string format, out string str)
        {
            str = me.ToString(format).ToLatexEquationString();
        }

        /// <summary>
        /// Конвертация числа в строку LaTeX с явным заданием формата
        /// и дефолтной размерности
        /// ВАЖНО! При задании формата с экспонентой ("e+"),
        /// долждна быть обязательно задана точность более двух
        /// символов после разделительного знака
        /// </summary>
        /// <param name="me"></param>
        /// <param name="format"></param>
        /// <param name="str"></param>
        /// <param name="strf"></param>

        public static void ToLatexString(this double me, string format, out string str, string mu, out string strf)
        {
            me.ToLatexString(format, out str);
            strf = str + @"~\text{" + mu + "}";
        }

        /// <summary>
        /// Конвертация числа в строку LaTeX с заданием формата
        /// из свойства Format объекта свойстов
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static string Str(this IProperty property)
        {
            return property.ToString().ToLatexEquationString();
        }

        /// <summary>
        /// Конвертация числа в строки LaTeX (value и value + measureUnit) с заданием формата
        /// из свойства Format объекта свойстов
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static void StrF(this IProperty property, out string str, out string strf)
        {
            str = strf = property.Str();
            if (!string.IsNullOrWhiteSpace(property.MeasureUnit))
            {
                if (!(property is CDoubleProperty DProperty) ||
                    !double.IsNaN(DProperty.getValue()))
                    strf += @"~\text{" + property.MeasureUnit + "}";
            }
        }

        /// <summary>
        /// Конвертация числа в строку LaTeX с заданием формата
        /// из свойства объекта
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static string Str(this IObject me, string propertyName)
        {
            IProperty property = me.getProperty(propertyName);
            if (property == null)
                return "StrERR";
            else
                return property.Str();
        }


        public static void StrF(this IObject me, string propertyName, out string str, out string strf)
        {
            IProperty property = me.getProperty(propertyName);
            if (property == null)
                str = strf = ("StrERR");
            else
                property.StrF(out str, out strf);
        }

        public static string StrF(this IObject me, string propertyName)
        {
            me.StrF(propertyName, out string str, out string strF);
            return strF;
        }

        public static bool ConvertToHtml(this string latex, string templatePath, string htmlFileName)
        {
            try
            {
                var baseDir = AppPaths.BaseDirectory;
                var mathJax = AppPaths.FromBaseDirectory("3rdparty", "MathJax", "es5", "tex-mml-chtml.js");
                var template = AppPaths.FromBaseDirectory("3rdparty", "LaTeX", "template.html");
                
                Directory.CreateDirectory(templatePath);
                var copyTemplatePath = Path.Combine(templatePath, "template.html");
                if(!File.Exists(copyTemplatePath))
                    File.Copy(template, copyTemplatePath);
                var result = LatexToHtml.ConvertToFile(latex, copyTemplatePath, mathJax, htmlFileName, "ru-RU", baseDir);
                foreach (string warn in result.Warnings)
                    LogBus.Warn("Сборка расчёта в HTML: " + warn);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DialogBus.ShowError(ex, Resources.ReportCreationError);
                return false;
            }

            return true;

        }

        public static bool ConvertToDocx(string latexFileName, string stylesheetPath, string docxFileName, IOperationProgress progress = null)
        {
            try
            {
                var stylesheet = AppPaths.FromBaseDirectory("3rdparty", "LaTeX", "stylesheet.docx");
                
                Directory.CreateDirectory(stylesheetPath);
                var copyStylesheetPath = Path.Combine(stylesheetPath, "stylesheet.docx");
                if(!File.Exists(copyStylesheetPath))
                    File.Copy(stylesheet, copyStylesheetPath);
                
                var result = Docx.LatexToDocx.ConvertFile(latexFileName, copyStylesheetPath, docxFileName,"Оглавление", progress);
                foreach (string warn in result.Warnings)
                    LogBus.Warn("Сборка отчёта DOCX: " + warn);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DialogBus.ShowError(ex, Resources.ReportCreationError);
                return false;
            }

            return true;
        }
    }
}
