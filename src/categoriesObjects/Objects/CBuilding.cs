/*
 * Models a building that holds rooms, either directly or nested in blocks, and works out the
 * building's category from the categories and areas of its enabled rooms. UpdateCategory is the
 * main path. It collects enabled rooms, orders them so that rooms a ventilation room draws from
 * are calculated first, and has each room update its own results. It then tests each building
 * category in turn using area sums from GetRoomsOfCategoryInfo, and writes a LaTeX report plus an
 * optional chart into two StringBuilders that Reset clears. Editable and displayed values are
 * registered in initialize and bound to private fields by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using telrara.Controls.Dialogs.ParallelProgressDialog;
using telrara.Model;
using telrara.Objects;
using telrara.Properties;

using LaTeX;

using categories.BaseClasses;
using categories.Exceptions;

namespace categories.Objects
{
  public class CBuilding : CObject, IBuilding
  {
    private bool _IsNeedCalculateCategory = true;
    private double _Square = 800;
    TBuildingCategory _Category;
    string _CategoryToString;

    /// <summary>
    /// Each property is bound to its backing field by the name string given as the third argument,
    /// so renaming a field without changing that string breaks the binding. The Order property is
    /// added only after Reset has run.
    /// </summary>
    public override void initialize()
    {
      base.initialize();

      // ======================================

      CBoolProperty isEnabled = new CBoolProperty("IsEnabled", this, "_IsEnabled");
      isEnabled.IsVisible = false;
      // Default = true
      isEnabled.isAffectsTheResult = true;
      addProperty(isEnabled);

      // ======================================

      CLimitedProperty<string> description = new CTextProperty("Description", this, "_Description");
      description.DisplayName = categories.Properties.Resources.Description;
      description.Category = "00_Identification";
      description.WidthEditField = 200;
      addProperty(description);

      // ======================================

      CBoolProperty isNeedCalculateCategory = new CBoolProperty("IsNeedCalculateCategory", this, "_IsNeedCalculateCategory");
      isNeedCalculateCategory.DisplayName = "Рассчитать категорию";
      isNeedCalculateCategory.ToolTip = "Класс функциональной пожарной опасности - Ф.5";
      isNeedCalculateCategory.Category = "01_CBuilding";
      isNeedCalculateCategory.isAffectsTheResult = true;
      // Toggling the calculation flag re-runs UpdatePropertiesCondition, which shows or hides
      // Square and CategoryToString.
      isNeedCalculateCategory.OnChange = _ => UpdatePropertiesCondition();
      addProperty(isNeedCalculateCategory);

      CDoubleProperty square = new CDoubleProperty("Square", this, "_Square");
      square.DisplayName = categories.Properties.Resources.Square;
      square.ToolTip = categories.Properties.Resources.AllRoomsSquare;
      square.Category = "01_CBuilding";
      square.Format = "0.#";
      square.MeasureUnit = telrara.Properties.Resources.muM2;
      square.MinValue = 1;
      square.isAffectsTheResult = true;
      addProperty(square);

      // The category enum is stored through a hidden int property, while the readable form is
      // shown through the read-only CategoryToString.
      CIntProperty category = new CIntProperty("Category", this, "_Category");
      category.IsVisible = false;
      addProperty(category);

      CStringProperty categoryToString = new CStringProperty("CategoryToString", this, "_CategoryToString");
      categoryToString.DisplayName = categories.Properties.Resources.Category;
      categoryToString.IsReadOnly = true;
      categoryToString.Category = "01_CBuilding";
      addProperty(categoryToString);

      _CategoryToString = Category.ToLocalizedString();

      Reset();


      CIntProperty orderProperty = new CIntProperty("Order", this, "_order");
      orderProperty.Category = "Order";
      orderProperty.DisplayName = "Order";
      orderProperty.IsVisible = false;
      addProperty(orderProperty);
    }

    public override bool isDefaultSelectedObject()
    {
      return true;
    }
    public override string getDefaultName()
    {
      return Resources.Building;
    }

    public override IObject castToParent(IObject obj)
    {
      // Блоки не имеют родителей
      return null;
    }


    public bool IsNeedCalculateCategory
    {
      get
      {
        return _IsNeedCalculateCategory;
      }
      set
      {
        _IsNeedCalculateCategory = value;
      }
    }
    public double Square
    {
      get
      {
        return _Square;
      }
      set
      {
        _Square = value;
      }
    }

    /// <summary>
    /// Walks the tree depth first and returns enabled CRoom children of this building and of
    /// enabled nested blocks. A room inside a disabled block is left out even if the room itself is
    /// enabled, because its block is never descended into.
    /// </summary>
    public List<IRoom> GetEnabledRooms()
    {
      var rooms = new List<IRoom>();

      addRooms(this, rooms);

      return rooms;

      void addRooms(IBlock block, List<IRoom> rooms1)
      {
        rooms1.AddRange(block.getChildsCast<CRoom>().Where(x => x.IsEnabled));

        foreach (var childBlock in block.getChildsCast<IBlock>().Where(x => x.IsEnabled))
          addRooms(childBlock, rooms1);
      }
    }

    /// <summary>
    /// Список кортежей 'помещение + имена блоков, в которых оно находится'
    /// </summary>
    /// <returns></returns>
    public List<KeyValuePair<IRoom, string>> GetEnabledRoomsAndBlockNames()
    {
      var result = new List<KeyValuePair<IRoom, string>>();

      addRooms(this, string.Empty);

      return result;

      // Children are visited in sorted order. Each enabled block adds its LaTeX-safe name and ". "
      // to the prefix, so a room in block A inside block B gets "B. A. ". The building's own name
      // is not included, and rooms directly in the building get an empty string.
      void addRooms(IBlock block, string blockNames)
      {
        foreach (var child in block.getChildsCastSorted<IDeactivatableObject>().Where(x => x.IsEnabled))
        {
          if (child is IBlock childBlock)
            addRooms(childBlock, blockNames + child.Name.ToLatexValidString() + ". ");
          else if (child is IRoom childRoom)
            result.Add(new KeyValuePair<IRoom, string>(childRoom, blockNames));
        }
      }
    }

    /// <summary>
    /// Gives each room a level equal to its depth in ventilation chains and returns the rooms
    /// ordered from highest level down. If ventilation room V extracts from room R, V gets 0 and R
    /// gets 1, so R is calculated before V. When a room is reached by several paths, it keeps the
    /// largest level. Rooms reached only through ventilation links are also added, so the result
    /// can hold rooms that are not in the input.
    /// </summary>
    private List<IRoom> SortRoomsForCalculation(IEnumerable<IRoom> rooms)
    {
      var roomsLevels = new Dictionary<IRoom, int>();

      foreach (var room in rooms)
        SetRoomLevel(room, 0);

      var resultRooms = new List<IRoom>(roomsLevels.OrderByDescending(kv => kv.Value).Select(kv => kv.Key));

      return resultRooms;

      void SetRoomLevel(IRoom room, int level)
      {
        if (room.RoomFeature.IsVentilationRoom())
          foreach (var sourceRoom in room.RoomsThatVentilationExtractingFrom.Values)
            SetRoomLevel(sourceRoom as IRoom, level + 1);

        if (!roomsLevels.ContainsKey(room))
          roomsLevels.Add(room, level);
        else
        {
          if (level > roomsLevels[room])
            roomsLevels[room] = level;
        }
      }
    }

    /// <summary>
    /// Runs each room's calculations, then sets Category and appends the building section to the
    /// LaTeX report. Every failure is added to the exceptions list instead of being thrown, so one
    /// bad room does not stop the others. Report text is appended without clearing; only Reset
    /// clears it.
    /// </summary>
    public void UpdateCategory(List<Exception> exceptions, CancellationToken cancellationToken)
    {
      var allRooms = GetEnabledRooms();
      var allRoomsSortedForCalculation = SortRoomsForCalculation(allRooms);

      using (var progress = ParallelProgressDialog.NewProgress(Name + "...", allRooms.Count))
      {

        foreach (var room in allRoomsSortedForCalculation)
        {
          // Cancellation is checked before each room, so rooms already processed keep their
          // updated results.
          if (cancellationToken.IsCancellationRequested) break;
          // -------------------------------------------------
          try
          {
            // Выполняем расчёт и формирования отчёта категорий помещения
            room.UpdateCategory();
          }
          catch (Exception ex)
          {
            exceptions.Add(ex);
          }

          // Расчёт класа пожарной опасности согласно ПУЭ для помещения
          try { room.UpdateClassPUE(); }
          catch (Exception ex) { exceptions.Add(ex); }

          // Расчёт класа пожаровзрывоопасной и пожарной опасности согласно ФЗ-123 для помещения
          try { room.UpdateClassFZ(); }
          catch (Exception ex) { exceptions.Add(ex); }

          // Сравнение суммарной площади обменивающихся позиций и площади помещения
          var placementSquare = room.getChildsCast<IPlacement>().Where(p => p.IsEnabled).Select(p => p.Square).DefaultIfEmpty(0).Sum();
          if (placementSquare > room.Square)
            exceptions.Add(new RoomSquareLessPlacementsSquaresException(room.getProperty("Square")));

          // The sorted list can contain ventilation source rooms outside allRooms, and the
          // progress bar was sized by allRooms.Count, so only those rooms advance it.
          if (allRooms.Contains(room))
            progress.Inc(1);
        }
      }


      // Определение категории здания
      Category = TBuildingCategory.bcUnknown;

      if (cancellationToken.IsCancellationRequested) return;
      if (!IsNeedCalculateCategory) return;

      _latexCategory.AddSection("Определение категории здания");

      if (!allRooms.Any())
      {
        string text = "Для определения категории здания недостаточно данных: нет помещений.";
        _latexCategory.AddParagraph(text);
        exceptions.Add(new categories.BaseClasses.ObjectIsEmptyException(text, this));
        return;
      }

      // For example, a building of 800 with rooms totalling 850 fails this check and gets no
      // category.
      var allRoomsSqare = allRooms.Sum(r => r.Square);

      if (Square < allRoomsSqare)
      {
        string text = categories.Properties.Resources.BuildingSquareLessRoomsSquaresError + ".";
        _latexCategory.AddParagraph(text);
        exceptions.Add(new BuildingSquareLessRoomsSquaresException(getProperty("Square")));
        return;
      }

      // Any single room with an unknown category blocks the building result. Those rooms are
      // listed in a name and area table, and the method returns without adding an exception.
      var unknowedCategoryRooms = allRooms.Where(r => r.Category == TRoomCategory.rcUnknown);
      if (unknowedCategoryRooms.Any())
      {
        _latexCategory.AddParagraph("Для определения категории здания недостаточно данных.");
        _latexCategory.AddParagraph("Перечень помещений, категории которых не определены, приведён ниже:");

        using (var table = _latexCategory.NewTable("", 0.8, 0.2))
        {
          table.AddRow("Помещение", "Площадь");
          foreach (var room in unknowedCategoryRooms)
          {
            table.AddRow(room.Name.ToLatexValidString(), room.StrF("Square") ?? "");
          }
        }
        return;
      }

      // Категория А
      GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcA, out var roomsG_Square, out var roomsG_Rate, out var roomsG_HaveAS);

      // Category A needs more than 5 % of the building area or more than 200 in A rooms. It also
      // needs more than 25 %, more than 1000, or at least one such room without an automatic
      // system. For example, 100 of 1000 is 10 %, so the building is A only if some A room lacks
      // an automatic system.
      if (roomsG_Rate > 0.05 || roomsG_Square > 200)
        if (roomsG_Rate > 0.25 || roomsG_Square > 1000 || !roomsG_HaveAS)
          Category = TBuildingCategory.bcA;

      // Категория Б
      var roomsAB_Square = 0.0;
      if (Category == TBuildingCategory.bcUnknown)
      {
        // The filter compares enum values, so which room categories count here depends on the
        // order of TRoomCategory.
        GetRoomsOfCategoryInfo(r => r.Category >= TRoomCategory.rcB, out var _roomsAB_Square, out var roomsAB_Rate, out var roomsAB_HaveAS);
        roomsAB_Square = _roomsAB_Square;

        if (roomsAB_Rate > 0.05 || roomsAB_Square > 200)
          if (roomsAB_Rate > 0.25 || roomsAB_Square > 1000 || !roomsAB_HaveAS)
            Category = TBuildingCategory.bcB;
      }

      // Категория В
      var roomsV_Square = 0.0;
      var roomsV_Rate = 0.0;
      var roomsV_HaveAS = false;
      if (Category == TBuildingCategory.bcUnknown)
      {
        GetRoomsOfCategoryInfo(r => r.Category >= TRoomCategory.rcV3, out var _roomsV_Square, out var _roomsV_Rate, out var _roomsV_HaveAS);
        roomsV_Square = _roomsV_Square;
        roomsV_Rate = _roomsV_Rate;
        roomsV_HaveAS = _roomsV_HaveAS;

        // The 5 % threshold applies when rooms matched in the B step have a non-zero area;
        // otherwise the threshold is 10 %. roomsAB_Square stays 0 when the B step was skipped.
        if (roomsV_Rate > 0.05 && roomsAB_Square != 0 || roomsV_Rate > 0.1 && roomsAB_Square == 0)
          if (roomsV_Rate > 0.25 || roomsV_Square > 3500 || !roomsV_HaveAS)
            Category = TBuildingCategory.bcV;
      }

      // Категория Г
      if (Category == TBuildingCategory.bcUnknown)
      {
        // The test uses the combined area and rate of the rooms from the V step and the G rooms.
        // For example, rates of 0.03 and 0.04 sum to 0.07, which passes the first check.
        GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcG, out var roomsG1_Square, out var roomsG1_Rate, out var roomsG1_HaveAS);
        var roomsVG_Square = roomsV_Square + roomsG1_Square;
        var roomsVG_Rate = roomsV_Rate + roomsG1_Rate;

        if (roomsVG_Rate > 0.05)
          if (roomsVG_Rate > 0.25 || roomsVG_Square > 5000 || !roomsV_HaveAS)
            Category = TBuildingCategory.bcG;
      }

      // Категория Д
      if (Category == TBuildingCategory.bcUnknown)
        Category = TBuildingCategory.bcD;

      // Формирование отчёта
      _latexCategory.AddParagraph("Площадь здания «" + Name.ToLatexValidString() + "» составляет $" + this.StrF("Square") + "$.");

      // This decides whether the summary table and the chart are produced. It is true when any
      // room has a category other than unavailable or unknown.
      bool toBuildCharts = allRoomsSortedForCalculation.Any(r => r.Category != TRoomCategory.rcUnavailable && r.Category != TRoomCategory.rcUnknown);

      if (toBuildCharts)
      {
        using (var table = _latexCategory.NewTable("", 0.2, 0.3, 0.3, 0.2))
        {
          table.AddRow("Категория",
            "Суммированная площадь помещений, м²",
            "Отношение суммированной площади помещений к площади здания, \\%",
            "Наличие АУПТ");

          var roomCategories = new[] {
              TRoomCategory.rcA,
              TRoomCategory.rcB,
              TRoomCategory.rcV1,
              TRoomCategory.rcV2,
              TRoomCategory.rcV3,
              TRoomCategory.rcV4,
              TRoomCategory.rcG,
              TRoomCategory.rcD,
            };

          // Categories with zero total area get no row. The automatic-system flag is shown by
          // looking up a resource whose key is the bool text, "True" or "False".
          foreach (var cat in roomCategories)
          {
            GetRoomsOfCategoryInfo(r => r.Category == cat, out var roomsAB4_Square, out var roomsAB4_Rate, out var roomsAB4_HaveAS);

            if (roomsAB4_Square > 0)
              table.AddRow(cat.ToLocalizedString(), roomsAB4_Square.ToString("0.#"), (roomsAB4_Rate * 100).ToString("0.#"), telrara.Properties.Resources.ResourceManager.GetString(roomsAB4_HaveAS.ToString()));
          }
        }
      }

      _latexCategory.AddParagraph("Здание «" + this.Name.ToLatexValidString() + "» относится к категории " + Category.ToLocalizedString() + ".");

      // The chart is rendered into a temporary file and referenced as a figure in the separate
      // charts buffer.
      if (toBuildCharts && ChartBus.IsAvailable)
      {
        var fileName = telrara.Buses.TempFilesBus.GetTempFileName();
        ChartBus.Renderer.SaveBuildingCategoriesChart(this, fileName);
        _latexCharts.AddFigure("Площадь помещений", fileName);
      }
    }

    public TBuildingCategory Category
    {
      get
      {
        return _Category;
      }
      // The setter writes the display string field directly. That keeps CategoryToString in step
      // without going through setPropertyValue.
      set
      {
        _Category = value;

        _CategoryToString = Category.ToLocalizedString();
      }
    }

    protected string _Description = "";
    public string Description
    {
      get { return _Description; }
      set { setPropertyValue("Description", value); }
    }

    protected bool _IsEnabled = true;
    public bool IsEnabled
    {
      get
      {
        return _IsEnabled;
      }
      // The value is pushed to each deactivatable child while that child's change notification is
      // switched off, and its previous notification setting is restored afterwards. The building
      // itself then sends a single message carrying its IsEnabled property, but only if its own
      // notifications are on.
      set
      {
        _IsEnabled = value;

        foreach (var child in getChildsCast<IDeactivatableObject>())
        {
          var icn = child.IsChangeNotificationEnabled;
          child.IsChangeNotificationEnabled = false;
          child.IsEnabled = value;
          child.IsChangeNotificationEnabled = icn;
        }

        if (IsChangeNotificationEnabled)
          telrara.Buses.MessageBus.sendMessage(12, getProperty("IsEnabled"));
      }
    }

    /// <summary>
    /// When the new parent is disabled, this sets the field directly, so the building is disabled
    /// without cascading to children or sending a message.
    /// </summary>
    public void CheckDeactivatedAfterSetParent()
    {
      if (_parent is IDeactivatableObject parent && !parent.IsEnabled)
        _IsEnabled = false;
    }
    public override void afterSetParent()
    {
      base.afterSetParent();

      CheckDeactivatedAfterSetParent();
    }

    public string ImageName
    {
      get
      {
        switch (Category)
        {
          case TBuildingCategory.bcA:
            return "bcA.png";
          case TBuildingCategory.bcB:
            return "bcB.png";
          case TBuildingCategory.bcV:
            return "bcV.png";
          case TBuildingCategory.bcG:
            return "bcG.png";
          case TBuildingCategory.bcD:
            return "bcD.png";
          case TBuildingCategory.bcUnknown:
            // With no category but report text present, for example after an early return in
            // UpdateCategory, a different icon is shown than for a building never calculated.
            return _latexCategory.Length > 0 ? "BuildingEx.png" : "Building.png";
          default:
            return "Building.png";
        }
      }
    }

    // LaTeX
    protected StringBuilder _latexCategory = new StringBuilder();
    protected StringBuilder _latexCharts = new StringBuilder();
    public string LatexCode => LatexCode_Category + LatexCode_Charts;
    public string LatexCode_Category => _latexCategory.ToString();
    public string LatexCode_Charts => _latexCharts.ToString();




    /// <summary>
    /// Filters the enabled rooms and returns their total area, that area as a fraction of the
    /// building Square, and whether every matched room has an automatic system. For example, 300 of
    /// a 1200 building gives 0.25. The rooms are collected again on every call, and the lazy query
    /// is enumerated twice. All returns true when nothing matches, but the area and rate are then
    /// 0.
    /// </summary>
    public void GetRoomsOfCategoryInfo(Func<IRoom, bool> categoryFilter,
      out double roomsSquare, out double roomsRate, out bool isRoomsHaveAutomaticSystems)
    {
      var roomsOfCategory = GetEnabledRooms().Where(r => categoryFilter(r));

      roomsSquare = roomsOfCategory.Select(r => r.Square).DefaultIfEmpty(0).Sum();
      roomsRate = roomsSquare == 0 ? 0 : roomsSquare / Square;

      isRoomsHaveAutomaticSystems = roomsOfCategory.All(r => r.HaveAutomaticSystem);
    }


    /// <summary>
    /// Adding or removing a child sends message 12 with the building itself as payload.
    /// </summary>
    protected override void afterAddChild(IObject c)
    {
      telrara.Buses.MessageBus.sendMessage(12, this);
    }
    public override void afterRemoveChild()
    {
      telrara.Buses.MessageBus.sendMessage(12, this);
    }

    /// <summary>
    /// Both lookups are null-checked, so properties that are not registered are skipped rather than
    /// causing an error.
    /// </summary>
    public override void UpdatePropertiesCondition(bool bWithChilds = false)
    {
      var prop = getProperty("Square");
      if (prop != null)
        prop.IsVisible = IsNeedCalculateCategory;

      prop = getProperty("CategoryToString");
      if (prop != null)
        prop.IsVisible = IsNeedCalculateCategory;

      base.UpdatePropertiesCondition(bWithChilds);
    }

    /// <summary>
    /// Clears the result and both report buffers. UpdateCategory only appends, so this must run
    /// before a fresh calculation to avoid duplicated report text.
    /// </summary>
    public void Reset()
    {
      Category = TBuildingCategory.bcUnknown;
      _latexCategory.Clear();
      _latexCharts.Clear();
    }

    public override IModel Model
    {
      get { return base.Model; }
      set
      {
        base.Model = value;

        // A building that has no order yet (-1) gets one more than the highest Order among the
        // model's buildings. Existing orders 0 and 2 give 3.
        if (_order == -1 && _model != null)
          Order = _model.getObjectsCast<IBuilding>().Max(x => x.Order) + 1;
      }
    }

    private int _order = -1;
    public int Order
    {
      get
      {
        return _order;
      }
      set
      {
        _order = value;
      }
    }
  }
}
