/*
 * Orders tree items by the objects they wrap, delegating to CategoriesObjectComparer. The same
 * item compares equal, and a null item sorts before any non-null one.
 */
using System.Collections.Generic;

using telrara.Objects;
using telrara.Utils.Tree;

namespace categories.Views
{
    public class CategoriesTreeNodeObjectComparer : CategoriesObjectComparer, IComparer<CTreeItem>
    {
        public int Compare( CTreeItem x, CTreeItem y )
        {
            if( x == y )
                return 0;
            if( x == null )
                return -1;
            if( y == null )
                return 1;
            // LinkedObject is cast directly, so each compared item must wrap an IObject.
            return base.Compare( (IObject)x.LinkedObject, (IObject)y.LinkedObject );
        }
    }
}
