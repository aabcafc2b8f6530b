/*
 * Copies the current object to the clipboard together with everything it depends on.
 * GetObjectsToWriteRecursive expands the selection: manager objects give way to their children,
 * groups to their members, and each plain object brings its children and the targets of its link
 * properties. The result is a set, so an object reached twice is written once.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using System.Collections.Generic;
using System.Linq;

namespace categories.Instruments
{
    public class CopyObjectInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnCopyObject");
            addComponentName("mnuCopyObject");
            setToolTip("Copy");
            setHotKeyToolTip("Ctrl+C");
        }

        public override void select()
        {
            base.select();

            var obj = getCurrentObject();
            if (obj != null)
            {
                // The set becomes a list for ClipboardBus.Write, so the written order is not tied
                // to the selection order.
                ClipboardBus.Write(new List<IObject>(GetObjectsToWriteRecursive(obj)));
            }
        }

        HashSet<IObject> GetObjectsToWriteRecursive(IObject obj)
        {
            HashSet<IObject> result = new HashSet<IObject>();
            //если "DBManager", или "CompositeLoadingManager", то запись только их дочерних объектов
            var rootManagers = new HashSet<IObject>();
            // A substance manager or composite-loading manager is not copied itself; its children
            // become the roots instead.
            if (obj is ISubstanceManager || obj is ICompositeLoadingManager)
                rootManagers.UnionWith(obj.getChildsCast<IObject>());
            if (obj is CGroupObject gr)
                foreach (IObject g in gr.getObjects())
                {
                    if (g is ISubstanceManager || g is ICompositeLoadingManager)
                        rootManagers.UnionWith(g.getChildsCast<IObject>());
                    else
                        rootManagers.Add(g);
                }
            // With no roots (a plain object, or a manager or group that yields none), the else
            // branch writes the object itself.
            if (rootManagers.Any())
            {
                foreach (var man in rootManagers)
                {
                    bool inside = false;
                    var par = man.getParent();
                    while (par != null)
                    {
                        // A root whose ancestor is also a root is skipped, because the ancestor's
                        // recursion already covers it. For example, a group of block B and a room
                        // R whose parent is B recurses from B only.
                        if (rootManagers.Contains(par))
                        {
                            inside = true;
                            break;
                        }
                        par = par.getParent();
                    }
                    if (!inside)
                        result.UnionWith(GetObjectsToWriteRecursive(man));
                }
            }
            else
            {
                result.Add(obj);
                //привязки при копировании пока карту не копируем, хотя и мешают при создании схемы в редакторе, поэтому не копируем
                if (!(obj is ICustomChart))
                    foreach (var link in obj.getProperties().OfType<CLinkProperty>())
                    {
                        // Each non-null link target is copied along with its own children and
                        // links.
                        if (link.getValue() != null)
                            result.UnionWith(GetObjectsToWriteRecursive(link.getValue()));
                    }
                foreach (var child in obj.getChildsCast<IObject>())
                {
                    result.UnionWith(GetObjectsToWriteRecursive(child));
                }
            }
            return result;
        }
    }
}
