/*
 * Collects a free-text room description, or a plain list of room names, and passes it to the
 * injected handler without blocking the window. On success it copies the handler's result into
 * Rooms and NamesOnly and closes with DialogResult true. The checkbox switches between the two
 * modes, and ApplyMode rewrites the title, hint, example and button caption to match. While a
 * request runs, SetBusy locks the inputs, and closing the window cancels the request. A failed
 * full parse can offer a names-only retry through a separate button.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

using telrara.Buses;

namespace categories.Controls.Dialogs {
  public partial class AddRoomFromDescriptionDialog : Window {
    /// <summary>Пример описания, которым заполняется поле по кнопке.</summary>
    public const string ExampleText = "Складское помещение 12 × 8 метров, высота 6 м. " +
                                      "Внутри два стеллажа площадью по 10 м², высота складирования 4 м, " +
                                      "расстояние между стеллажами 2 м. На стеллажах хранится картон — по 200 кг на каждом.";

    /// <summary>Пример перечня наименований (как в экспликации).</summary>
    public const string NamesExampleText =
      "1. узловая 125/1,\r\n" +
      "2. закрытая зона 53, (пожарная нагрузка по ТХ)\r\n" +
      "8. щитовая 127,\r\n" +
      "10. венткамера 52, (проект ОВ)";

    private const string FullHint =
      "Просто напишите обычным текстом, что это за помещение и что в нём находится, как рассказали бы коллеге. " +
      "FireCat поймёт описание, создаст помещение с участками и горючей нагрузкой. " +
      "Можно описать сразу несколько помещений — например, вставить строки таблицы из Excel.";

    private const string NamesHint =
      "Вставьте перечень помещений — например, из экспликации. FireCat создаст помещения с этими наименованиями " +
      "(и с площадью, если она указана), а участки и горючую нагрузку вы заполните сами.";

    /// <summary>
    /// Called with the trimmed text, the mode flag and a cancellation token; its awaited result
    /// decides whether the dialog closes or shows an error.
    /// </summary>
    private readonly RoomDescriptionHandler _handler;
    /// <summary>
    /// A new source is created for each request; Window_Closing cancels only the most recent one.
    /// </summary>
    private CancellationTokenSource _cancellation;

    /// <summary>
    /// Set only on a successful result; the caller reads it after ShowDialog returns true.
    /// </summary>
    public object Rooms { get; private set; }

    /// <summary>
    /// Taken from the handler's result, not from the checkbox.
    /// </summary>
    public bool NamesOnly { get; private set; }

    public AddRoomFromDescriptionDialog(RoomDescriptionHandler handler) {
      InitializeComponent();
      //Владельца берём из общей шины параметров.
      Owner = ParameterBus.getParameter<Window>("MainWindow");
      _handler = handler;
      // Called here so the captions match the checkbox's initial state before the window is first
      // shown.
      ApplyMode();
    }

    /// <summary>Перестроить подписи и примеры под выбранный режим.</summary>
    private void ApplyMode() {
      // An indeterminate (null) checkbox counts as unchecked.
      bool namesOnly = chkNamesOnly.IsChecked.GetValueOrDefault();
      tbTitle.Text = namesOnly ? "Вставьте перечень помещений" : "Опишите помещение — остальное сделает FireCat";
      tbHint.Text = namesOnly ? NamesHint : FullHint;
      tbExample.Text = namesOnly ? NamesExampleText : ExampleText;
      btnCreate.Content = namesOnly ? "Создать помещения" : "Создать помещение";
    }

    private void ChkNamesOnly_Changed(object sender, RoutedEventArgs e) {
      ApplyMode();
      // The stub offer belongs to a failed full-mode attempt, so it is hidden once the mode
      // changes.
      HideStubsOffer();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      Resources["UIScale"] = ConfigBus.UIScale;
      tbDescription.Focus();
    }

    private void Window_ContentRendered(object sender, EventArgs e) {
      //Переход с подгонки под контент: ограничения задаются текущим фактическим размером.
      if (SizeToContent == SizeToContent.Manual) return;
      SizeToContent = SizeToContent.Manual;
      // The minimums are 70 % of the first fitted size, e.g. 600×400 gives MinWidth 420 and
      // MinHeight 280.
      MinWidth = Math.Round(ActualWidth * 0.7);
      MinHeight = Math.Round(ActualHeight * 0.7);
      // Lifts the grid's width cap so the content can widen when the user resizes the window.
      gridRoot.ClearValue(MaxWidthProperty);
    }

    private void Window_Closing(object sender, CancelEventArgs e) {
      // Null-conditional because the window may close before any request has started.
      _cancellation?.Cancel();
    }

    private void BtnInsertExample_Click(object sender, RoutedEventArgs e) {
      tbDescription.Text = chkNamesOnly.IsChecked.GetValueOrDefault() ? NamesExampleText : ExampleText;
      tbDescription.Focus();
      tbDescription.CaretIndex = tbDescription.Text.Length;
    }

    /// <summary>
    /// CreateAsync is async void; it catches its own exceptions, so nothing escapes to the caller.
    /// </summary>
    private void BtnCreate_Click(object sender, RoutedEventArgs e) => CreateAsync(chkNamesOnly.IsChecked.GetValueOrDefault());

    private void BtnCreateStubs_Click(object sender, RoutedEventArgs e) {
      // The checkbox is ticked so that the visible mode matches the names-only request sent next.
      chkNamesOnly.IsChecked = true;
      CreateAsync(true);
    }

    private async void CreateAsync(bool namesOnly) {
      string description = tbDescription.Text?.Trim();
      // Whitespace-only input trims to empty and is rejected here without calling the handler.
      if (string.IsNullOrEmpty(description)) {
        ShowError(namesOnly
          ? "Вставьте перечень помещений в поле ввода — или начните с примера выше."
          : "Опишите помещение в поле ввода — или начните с примера выше.");
        return;
      }
      // Busy mode also hides any earlier error and stub offer before the new request runs.
      SetBusy(true);
      _cancellation = new CancellationTokenSource();
      try {
        RoomDescriptionResult result = await _handler(description, namesOnly, _cancellation.Token);
        if (result.Success) {
          Rooms = result.Rooms;
          NamesOnly = result.NamesOnly;
          // Setting DialogResult on a window shown with ShowDialog also closes it.
          DialogResult = true;
        } else {
          ShowError(result.ErrorMessage ?? "Не удалось разобрать описание. Попробуйте переформулировать.");
          // RoomsCount only changes the button caption; the retry still sends the same text in
          // names-only mode.
          if (result.CanRetryAsNames) ShowStubsOffer(result.RoomsCount);
        }
      } catch (OperationCanceledException) {
        //Окно закрыто во время запроса к серверу — обрабатывать нечего.
      } catch (Exception exception) {
        // Any other failure is reported as a connection problem, with the exception message
        // appended.
        ShowError("Не удалось связаться с сервером FireCat. Проверьте подключение к интернету и повторите попытку.\n" +
                  "Технические детали: " + exception.Message);
      } finally {
        SetBusy(false);
      }
    }

    private void SetBusy(bool isBusy) {
      tbDescription.IsEnabled = !isBusy;
      btnCreate.IsEnabled = !isBusy;
      btnCreateStubs.IsEnabled = !isBusy;
      chkNamesOnly.IsEnabled = !isBusy;
      btnInsertExample.IsEnabled = !isBusy;
      pnlProgress.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
      // Errors are cleared only when entering busy mode, so an error set during the request stays
      // visible after SetBusy(false).
      if (isBusy) {
        tbError.Visibility = Visibility.Collapsed;
        HideStubsOffer();
      }
    }

    private void ShowError(string message) {
      tbError.Text = message;
      tbError.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Показать кнопку «Создать без нагрузки» — запасной путь, когда в описании явно перечислены
    /// помещения, но основной запрос не справился.
    /// </summary>
    private void ShowStubsOffer(int? roomsCount) {
      // A null count compares as not greater than 0 and gives the generic caption; for example, 3
      // gives a caption that includes the number 3.
      btnCreateStubs.Content = roomsCount > 0 ? $"Создать {roomsCount} помещ. без нагрузки" : "Создать без нагрузки";
      btnCreateStubs.ToolTip = "Создать помещения только по наименованиям — без участков и горючей нагрузки. Это ещё один запрос к серверу.";
      btnCreateStubs.Visibility = Visibility.Visible;
    }

    private void HideStubsOffer() => btnCreateStubs.Visibility = Visibility.Collapsed;
  }
}
