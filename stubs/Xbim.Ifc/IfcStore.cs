// Stand-in for Xbim.Ifc (IFC toolkit, small working replacement): opens an IFC STEP file (IFC2X3, IFC4) into memory for reading.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4;
using Xbim.IO;
using Xbim.IO.Step21;

namespace Xbim.Ifc
{
    /// <summary>Поставщик хранения модели; заменитель хранит модель только в памяти.</summary>
    public interface IModelProviderFactory { }

    public static class MemoryModelProviderExtensions
    {
        // модель и так читается в память: выбирать другого поставщика не из чего
        public static void UseMemoryModelProvider(this IModelProviderFactory factory) { }
    }

    public sealed class IfcStore : IDisposable
    {
        private sealed class MemoryProviderFactory : IModelProviderFactory { }

        private IfcModel _model;

        private IfcStore(IfcModel model) { _model = model; }

        public static IModelProviderFactory ModelProviderFactory { get; } = new MemoryProviderFactory();

        /// <summary>Экземпляры модели (для OfType&lt;IIfc...&gt;()).</summary>
        public IEnumerable<IPersistEntity> Instances => _model?.Instances ?? Enumerable.Empty<IPersistEntity>();

        /// <summary>Читает файл IFC (STEP); progDelegate получает процент прочитанного.</summary>
        public static IfcStore Open(string path, XbimEditorCredentials editorDetails = null, double? ifcDatabaseSizeThreshHold = null,
            ReportProgressDelegate progDelegate = null, XbimDBAccess accessMode = XbimDBAccess.Read, int codePageOverride = -1)
        {
            return new IfcStore(new IfcModel(StepFile.Read(path, progDelegate, codePageOverride)));
        }

        public void Dispose() { _model = null; }
    }
}
