using telrara.Info;
using telrara.Buses;
using telrara.Executors;
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Dialogs;
using categories.Properties;
using System.Collections.Generic;
using System.Linq;

namespace categories.Instruments
{
    public class ChangeBlockInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuChangeBlock");
            setToolTip("ChangeBlock");
            setCheckCursor(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            if (obj is CGroupObject groupObj) //////// обработка группового выделения
            {
                var allBlocks = groupObj.getObjects();
                var block = GetParentBlock(allBlocks[0]);

                if (allBlocks.Any(x => GetParentBlock(x) is null))
                {
                    return null;
                }
                return block;
            }
            return GetParentBlock(obj);
        }

        public override void select()
        {
            if (!_isEnabled)
                return;
            base.select();

            var objs = new List<IObject>();
            if (getCurrentObject() is CGroupObject objects)
            {
                objs.AddRange(objects.getObjects());
            }
            else
            {
                objs.Add(getCurrentObject());
            }

            var dlg = new ChangeBlockDialog(objs);
            if (dlg.ShowDialog().Value)
            {
                var block = dlg.SelectedBlock;

                if (dlg.IsNewBlockChecked)
                {
                    var queryBlock = new CQuery((int)QueryCode.CREATE_OBJECT, "ClassName", "CBlock");
                    MessageBus.sendQuery(queryBlock);
                    IBlock newBlock = queryBlock.getParameter<IBlock>("Object");
                    if (newBlock != null)
                    {
                        newBlock.setName(dlg.NewBlockName);
                        newBlock.setParent(dlg.SelectedBlock);
                        block = newBlock;
                    }
                    // добавляем новый блок 
                }

                if (objs.Contains(block))
                {
                    return;
                }

                foreach (var obj in objs)
                {
                    obj.setParent(block);
                }

                MessageBus.sendMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, block);
            }
        }

        internal static IObject GetParentBlock(IObject obj)
        {
            if (!(obj is IRoom) && !(obj is IBlock))
                return null;
            return obj.getParent();
        }
    }
}
