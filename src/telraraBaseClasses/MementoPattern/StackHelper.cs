using System.Collections.Generic;
using System.Linq;

namespace MementoPattern
{
    public static class StackHelper
    {
        /// <summary>
        /// Кладёт элементы src в dst, сохраняя их порядок (верхний элемент src станет верхним в dst).
        /// </summary>
        public static void PushStack<T>(Stack<T> dst, Stack<T> src)
        {
            foreach (T item in src.Reverse()) dst.Push(item);
        }
    }
}
