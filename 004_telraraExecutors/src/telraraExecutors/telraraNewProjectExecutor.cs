using System;

using telrara.Buses;
using telrara.Data;
using telrara.Helpers;
using telrara.Objects;
using telrara.Properties;

namespace telrara.Executors
{
    public class telraraNewProjectExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            addOperationCode(OperationCodes.NEW_PROJECT);
        }

        public override void execute(IQuery query)
        {
            if (query == null) return;

            ThreadHelper.RunInMainThreadWait(() => 
            {
                ParameterBus.setParameter("ProjectFileName", string.Empty);
                ParameterBus.setParameter("ProjectName", Resources.NewProject);

                CQuery resetModeQuery = new CQuery(OperationCodes.RESET_MODEL);
                MessageBus.sendMessage(MessageCodes.EXECUTE_COMMAND, resetModeQuery);

                CQuery resetDataQuery = new CQuery(OperationCodes.RESET_DATA);
                MessageBus.sendMessage(MessageCodes.EXECUTE_COMMAND, resetDataQuery);

                CQuery loadAllDataQuery = new CQuery(OperationCodes.REFRESH_DATA);
                MessageBus.sendMessage(MessageCodes.EXECUTE_COMMAND, loadAllDataQuery);

                ParameterBus.setParameter("IsModelChanged", false);
                _model.Cursor.Object = _model.getFirstObject<IObject>();                               
                MessageBus.sendMessage(MessageCodes.NOTIFY_PROJECT_OPENED);
                MessageBus.sendMessage(MessageCodes.UPDATE_WINDOW_TITLE);
                
                MessageBus.sendQuery(OperationCodes.RESET_UNDO_REDO_STACKS);
            });
        }
    }
}
