/*
 * Implements IChartRenderer by creating each chart without a control, attaching the building or
 * room, refreshing it and saving it as a PNG file; custom charts are passed to a static renderer.
 */
using categories.BaseClasses;

namespace categories.Charts
{
  public sealed class CategoriesChartRenderer : IChartRenderer
  {
    public void SaveBuildingCategoriesChart(IBuilding building, string fileName)
    {
      var chart = new CBuildingPieChart(null) { Building = building };
      chart.Refresh();
      chart.SaveToPng(fileName);
    }

    public void SaveRoomLoadingChart(IRoom room, string fileName)
    {
      var chart = new CRoomLoadingChart(null) { Room = room };
      chart.Refresh();
      chart.SaveToPng(fileName);
    }

    public void SaveCustomChart(ICustomChart chart, string fileName)
    {
      CCustomChartRenderer.SaveToPng(chart, fileName);
    }
  }
}
