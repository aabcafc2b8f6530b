// Stand-in for the FireCat room description server (a language-model service that cannot be had here): it lists rooms by name only.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace FireCat
{
    /// <summary>
    /// Сервер разбора текстовых описаний помещений. Заменитель: перечень наименований разбирается построчно
    /// (строка - помещение, столбец таблицы после наименования - площадь), полное описание с участками и нагрузкой
    /// разобрать нельзя - NotSupportedException.
    /// </summary>
    public static class RoomDescriptionServer
    {
        /// <summary>
        /// Ответ сервера в JSON: {"Rooms":[{"Name":..., "Square":...}]}.
        /// </summary>
        public static Task<string> DescribeRoomsAsync(string description, bool namesOnly, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!namesOnly)
                throw new NotSupportedException("Разбор описания с участками и горючей нагрузкой выполняет сервер FireCat, он недоступен. " +
                                                "Можно создать помещения по перечню наименований.");
            var rooms = (description ?? string.Empty).Split('\n').Select(line => line.Split('\t'))
                .Select(cells => new
                {
                    Name = Regex.Replace(cells[0], @"\([^)]*\)", string.Empty).Trim().TrimEnd(',', ';').Trim(),
                    Square = cells.Length > 1 && double.TryParse(cells[1].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double s) ? s : (double?)null
                })
                .Where(room => room.Name.Length > 0);
            return Task.FromResult(JsonSerializer.Serialize(new { Rooms = rooms }));
        }
    }
}
