/*
 * Builds a tree-map of a building's room categories, nesting the areas cumulatively: А with Б,
 * then with В1–В3, then with Г, while Д sits beside them at the root. The constructor replaces the
 * chart control's panels with one tree-map panel. Building must be set before Refresh, which
 * rebuilds the node tree from the building's per-category totals and then redraws. A category
 * whose sum is not positive gets no node, and a group that would hold only one member is replaced
 * by that member.
 */
using categories.BaseClasses;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.Dom;
using System;

namespace categories.Charts
{
  public class CBuildingMapChart
  {
    public IBuilding Building { get; set; }
    private readonly NChartControl _chartControl;
    private readonly NTreeMapChart _treeMap;

    /// <summary>
    /// Takes an untyped object; the panels are cleared and the tree-map added only when it casts to
    /// NChartControl.
    /// </summary>
    public CBuildingMapChart(Object chartControl)
    {
      _chartControl = chartControl as NChartControl;
      if (_chartControl == null) return;
      _chartControl.Panels.Clear();

      _treeMap = new NTreeMapChart();
      _chartControl.Panels.Add(_treeMap);
      _treeMap.DockMode = PanelDockMode.Fill;
    }

    /// <summary>
    /// Rebuilds the nodes before redrawing so the chart reflects the current Building.
    /// </summary>
    public void Refresh()
    {
      UpdateBuildingMap();
      _treeMap.Refresh();
    }

    private void UpdateBuildingMap()
    {
      // With no building set, the previously built nodes are left as they were.
      if (Building == null) return;

      // Each call filters rooms by one category and returns two totals and a flag; a set flag adds
      // an asterisk to that category's label.
      Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcA, out double sumА, out double sumArlА, out bool calcОО);
      Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcB, out double sumБ, out double sumArlБ, out bool calcББ);

      Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcV4, out double sumВ4, out double sumArlВ4, out bool calcВ4);
      Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcV3, out double sumВ3, out double sumArlВ3, out bool calcВ3);
      Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcV2, out double sumВ2, out double sumArlВ2, out bool calcВ2);
      Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcV1, out double sumВ1, out double sumArlВ1, out bool calcВ1);

      Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcG, out double sumГ, out double sumArlГ, out bool calcГ);
      Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcD, out double sumД, out double sumArlД, out bool calcД);

      // A group label gets an asterisk only when every category inside it was flagged; calcV123
      // also requires both the А and Б flags.
      bool calcAB = calcОО && calcББ;
      bool calcV123 = calcAB && calcВ1 && calcВ2 && calcВ3;

      // Clearing first keeps repeated refreshes from stacking old trees.
      _treeMap.RootTreeMapNode.ChildNodes.Clear();

      var rootNode = new NGroupTreeMapNode("Категории помещений здания");
      _treeMap.RootTreeMapNode.ChildNodes.AddChild(rootNode);

      var А = sumА > 0 ? new NValueTreeMapNode(sumА, sumArlА, calcОО ? "А*" : "А") : null;
      if (А != null) А.ChangeValueType = ChangeValueType.Percentage;
      var Б = sumБ > 0 ? new NValueTreeMapNode(sumБ, sumArlБ, calcББ ? "Б*" : "Б") : null;
      var В1 = sumВ1 > 0 ? new NValueTreeMapNode(sumВ1, sumArlВ1, calcВ1 ? "В1*" : "В1") : null;
      var В2 = sumВ2 > 0 ? new NValueTreeMapNode(sumВ2, sumArlВ2, calcВ2 ? "В2*" : "В2") : null;
      var В3 = sumВ3 > 0 ? new NValueTreeMapNode(sumВ3, sumArlВ3, calcВ3 ? "В3*" : "В3") : null;
      var Г = sumГ > 0 ? new NValueTreeMapNode(sumГ, sumArlГ, "Г") : null;
      var Д = sumД > 0 ? new NValueTreeMapNode(sumД, sumArlД, "Д") : null;

      NTreeMapNode part1 = null;
      if (А != null && Б != null)
      {
        part1 = new NGroupTreeMapNode(calcAB ? "(А + Б)*" : "А + Б");
        (part1 as NGroupTreeMapNode).ChildNodes.AddChild(А);
        (part1 as NGroupTreeMapNode).ChildNodes.AddChild(Б);
      }
      else if (А != null) part1 = А;
      else if (Б != null) part1 = Б;

      NTreeMapNode part2 = null;
      // part1 counts as one member whether it is a group or a single node. Example: if only В2 and
      // Г are positive, cnt is 1, so part2 is В2 itself, and part3 becomes the "А + Б + В1..В3 +
      // Г" group holding В2 and Г.
      var cnt = (part1 != null ? 1 : 0) + (В1 != null ? 1 : 0) + (В2 != null ? 1 : 0) + (В3 != null ? 1 : 0);
      if (cnt > 1)
      {
        part2 = new NGroupTreeMapNode(calcV123 ? "(А + Б + В1..В3)*" : "А + Б + В1..В3");
        if (part1 != null)
          (part2 as NGroupTreeMapNode).ChildNodes.AddChild(part1);
        if (В1 != null)
          (part2 as NGroupTreeMapNode).ChildNodes.AddChild(В1);
        if (В2 != null)
          (part2 as NGroupTreeMapNode).ChildNodes.AddChild(В2);
        if (В3 != null)
          (part2 as NGroupTreeMapNode).ChildNodes.AddChild(В3);
      }
      else if (part1 != null) part2 = part1;
      else if (В1 != null) part2 = В1;
      else if (В2 != null) part2 = В2;
      else if (В3 != null) part2 = В3;

      NTreeMapNode part3 = null;
      if (part2 != null && Г != null)
      {
        part3 = new NGroupTreeMapNode(calcV123 ? "(А + Б + В1..В3)* + Г" : "А + Б + В1..В3 + Г");
        (part3 as NGroupTreeMapNode).ChildNodes.AddChild(part2);
        (part3 as NGroupTreeMapNode).ChildNodes.AddChild(Г);
      }
      else if (part2 != null) part3 = part2;
      else if (Г != null) part3 = Г;

      if (part3 != null)
        rootNode.ChildNodes.AddChild(part3);
      // Д is added at the root beside the cumulative group, not inside it.
      if (Д != null)
        rootNode.ChildNodes.AddChild(Д);
    }
  }
}
