/*
 * Base for LaTeX fragments that write into a builder shared with their creator: constructors emit
 * opening text, and each subclass's Dispose emits any closing text.
 */
using System;
using System.Text;

namespace LaTeX
{
    public abstract class CLatexDocumentMember : IDisposable
    {
        protected StringBuilder _latex;

        public abstract void Dispose();
        public CLatexDocumentMember(StringBuilder latex)
        {
            _latex = latex;
        }

        /// <summary>
        /// Добавление пользовательского кода.
        /// </summary>
        /// <param name="custom"></param>
        public void AddCustomCode(string custom)
        {
            _latex.AppendLine(custom);
        }
    }
}
