/*
 * Resets the application to a fresh, unsaved project. The whole sequence runs on the main thread,
 * and the calling thread waits for it. It clears the project file name, sets the default project
 * name and empties the model and records through queries. It then creates default objects, puts
 * the cursor on the first object and announces the open. Last, it resets the undo and redo stacks.
 */
using System;

using telrara.Buses;
using telrara.Data;
using telrara.Info;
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
            addOperationCode((int)QueryCode.NEW_PROJECT);
        }

        public override void execute(IQuery query)
        {
            if (query == null) return;

            ThreadHelper.RunInMainThreadWait(() => 
            {
                // An empty ProjectFileName makes a later save fall back to the save-as dialog.
                ParameterBus.setParameter("ProjectFileName", string.Empty);
                ParameterBus.setParameter("ProjectName", Resources.NewProject);

                CQuery resetModeQuery = new CQuery((int)QueryCode.CLEAR_MODEL);
                MessageBus.sendMessage((int)MessageCode.QUERY, resetModeQuery);

                CQuery resetDataQuery = new CQuery((int)QueryCode.REMOVE_ALL_RECORDS);
                MessageBus.sendMessage((int)MessageCode.QUERY, resetDataQuery);

                CQuery loadAllDataQuery = new CQuery((int)QueryCode.CREATE_DEFAULT_OBJECTS);
                MessageBus.sendMessage((int)MessageCode.QUERY, loadAllDataQuery);

                // The model is marked unchanged after default objects are created, so closing
                // right away does not prompt to save them.
                ParameterBus.setParameter("IsModelChanged", false);
                _model.Cursor.Object = _model.getFirstObject<IObject>();                               
                MessageBus.sendMessage((int)MessageCode.PROJECT_OPEN_FINISHED);
                MessageBus.sendMessage((int)MessageCode.UPDATE_WINDOW_TITLE);
                
                MessageBus.sendQuery((int)QueryCode.RESET_UNDO_REDO_STACKS);
            });
        }
    }
}
