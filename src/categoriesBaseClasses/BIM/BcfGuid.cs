using System;

namespace categories.BIM
{
    /// <summary>
    /// Генерация GUID для элементов BCF-файла (формат BCF 2.1: строчные цифры в формате D).
    /// </summary>
    public static class BcfGuid
    {
        /// <summary>
        /// Создает GUID в формате BCF 2.1 (строчные буквы и цифры, формат D, например "5c8e1f2a-...").
        /// </summary>
        /// <returns>Строковое представление нового GUID</returns>
        public static string NewGuid()
        {
            // Format D gives 36 characters: 32 hex digits grouped 8-4-4-4-12 and joined by
            // hyphens.
            return Guid.NewGuid().ToString("D").ToLower();
        }
    }
}
