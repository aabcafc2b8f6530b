using System.Collections.Generic;

namespace telrara.Utils.Tree
{
    /// <summary>
    /// Узел дерева объектов: связанный объект модели и дочерние узлы.
    /// </summary>
    public class CTreeItem
    {
        public CTreeItem(object linkedObject)
        {
            LinkedObject = linkedObject;
        }

        public object LinkedObject { get; }

        public List<CTreeItem> Children { get; } = new List<CTreeItem>();
    }
}
