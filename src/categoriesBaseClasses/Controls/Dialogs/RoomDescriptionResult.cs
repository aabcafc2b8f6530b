/*
 * Carries the handler's outcome to the dialog, which reads Success first, then uses either Rooms
 * and NamesOnly or ErrorMessage, CanRetryAsNames and RoomsCount.
 */
namespace categories.Controls.Dialogs {
  /// <summary>Результат разбора текстового описания помещений.</summary>
  public class RoomDescriptionResult {
    public bool Success { get; set; }

    public string ErrorMessage { get; set; }

    public object Rooms { get; set; }

    public bool NamesOnly { get; set; }

    public bool CanRetryAsNames { get; set; }

    public int? RoomsCount { get; set; }
  }
}
