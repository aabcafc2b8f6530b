using System.Threading;
using System.Threading.Tasks;

namespace categories.Controls.Dialogs {
    /// <summary>
    /// В. интерфейс для бинарной неуниверсальной буферезации аргументов
    /// и результатов создания диалога выбора помещений из описания
    /// </summary>
    public delegate Task<RoomDescriptionResult> RoomDescriptionHandler(string description, bool namesOnly, CancellationToken cancellationToken);
}
