/*
 * Builds a Dynamo graph file that writes computed room categories into a Revit model. Export asks
 * BuildPythonScript for the Python source, with the room list and the parameter and group names
 * baked in as escaped literals. BuildDynJson then wraps that source into the JSON of a two-node
 * graph, and the result is written to disk. Both texts are assembled line by line through Line.
 * PyEscape protects values inside Python literals, and JsonEscape protects the whole script again
 * inside a JSON string. No state is kept between calls, and each call makes fresh node
 * identifiers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace categories.BIM
{
    /// <summary>
    /// Экспорт рассчитанных категорий помещений в граф Autodesk Dynamo.
    /// Формируется файл .dyn (JSON), содержащий Python-ноду (CPython3), которая
    /// по IFC GlobalId помещений записывает категорию в параметр типа Text модели
    /// Revit. Запуск графа в Dynamo (Run) выполняет запись.
    /// </summary>
    public static class DynamoExport
    {
        /// <summary>
        /// Записывает файл графа Dynamo: при отсутствии в модели Revit параметра
        /// помещений PARAM_NAME он создается (в общем файле параметров, в группе
        /// PSET_NAME и связанном с категориями помещений), после чего категория
        /// записывается по IFC GlobalId каждого рассчитанного помещения.
        /// </summary>
        /// <param name="dynFilename">Путь к создаваемому файлу .dyn</param>
        /// <param name="selectedRooms">Помещения, для которых рассчитаны категории</param>
        /// <param name="format">Формат экспертизы (задает параметр и группу свойств)</param>
        public static void Export(string dynFilename, List<IfcRoomDto> selectedRooms, IdsExportFormat format)
        {
            // The script is built first because it is embedded whole, as one string, in the graph
            // JSON.
            string pythonCode = BuildPythonScript(selectedRooms, format);
            // The graph name is the file name without folder and extension, so a path ending in
            // rooms.dyn gives the name rooms.
            string dyn = BuildDynJson(Path.GetFileNameWithoutExtension(dynFilename), pythonCode);
            // Writes UTF-8 without a byte order mark; Cyrillic text in the script and JSON passes
            // through unescaped, so the encoding must be UTF-8. An existing file at the path is
            // overwritten.
            File.WriteAllText(dynFilename, dyn, new UTF8Encoding(false));
        }

        /// <summary>Строит Python-скрипт, выполняемый в Dynamo.</summary>
        private static string BuildPythonScript(List<IfcRoomDto> rooms, IdsExportFormat format)
        {
            // Every script line ends with the bare newline added by Line, so the text has the same
            // line endings on any platform.
            StringBuilder sb = new StringBuilder();
            Line(sb, "# -*- coding: utf-8 -*-");
            Line(sb, "# Файл сгенерирован FireCategories: запись категорий помещений в модель Revit.");
            Line(sb, "# Запустите выполнение графа (Run) — каждому помещению, найденному по");
            Line(sb, "# IFC GlobalId, будет записана категория в параметр PARAM_NAME.");
            Line(sb, "");
            // os and tempfile are needed only when a shared parameter file has to be created; clr
            // loads the Revit assemblies so the imports below resolve.
            Line(sb, "import os");
            Line(sb, "import tempfile");
            Line(sb, "import clr");
            Line(sb, "clr.AddReference('RevitAPI')");
            Line(sb, "clr.AddReference('RevitServices')");
            Line(sb, "");
            Line(sb, "from Autodesk.Revit.DB import FilteredElementCollector, SpatialElement, ExportUtils, \\");
            Line(sb, "    BuiltInCategory, ExternalDefinitionCreationOptions");
            Line(sb, "from RevitServices.Persistence import DocumentManager");
            Line(sb, "from RevitServices.Transactions import TransactionManager");
            Line(sb, "");
            Line(sb, "# наличие типов зависит от версии Revit API");
            // Each optional import falls back to None, so the helpers below can test which API is
            // present instead of failing when the script loads.
            Line(sb, "try:");
            Line(sb, "    from Autodesk.Revit.DB import SpecTypeId          # Revit 2021+");
            Line(sb, "except ImportError:");
            Line(sb, "    SpecTypeId = None");
            Line(sb, "try:");
            Line(sb, "    from Autodesk.Revit.DB import GroupTypeId         # Revit 2022+");
            Line(sb, "except ImportError:");
            Line(sb, "    GroupTypeId = None");
            Line(sb, "try:");
            Line(sb, "    from Autodesk.Revit.DB import ParameterType       # удален в новых версиях");
            Line(sb, "except ImportError:");
            Line(sb, "    ParameterType = None");
            Line(sb, "try:");
            Line(sb, "    from Autodesk.Revit.DB import BuiltInParameterGroup");
            Line(sb, "except ImportError:");
            Line(sb, "    BuiltInParameterGroup = None");
            Line(sb, "");
            Line(sb, "# Название записываемого параметра помещения (пресет экспертизы)");
            // Both names depend on the format and are embedded as Python unicode literals;
            // PyEscape keeps a quote or backslash in them from ending the literal early.
            Line(sb, "PARAM_NAME = u'" + PyEscape(IdsExport.GetBaseName(format)) + "'");
            Line(sb, "# Название группы свойств (Pset) — группа общего параметра");
            Line(sb, "PSET_NAME = u'" + PyEscape(IdsExport.GetPropertySet(format)) + "'");
            Line(sb, "");
            Line(sb, "# (IFC GlobalId, категория, имя помещения — для отчета)");
            Line(sb, "ROOMS = [");
            // One tuple per room; with an empty list the script still runs, creates or extends the
            // parameter and reports only that.
            foreach (var room in rooms)
            {
                // The report name adds the long name in parentheses when present, so Name 101 with
                // LongName Storage gives 101 (Storage), while an empty LongName gives just 101.
                string name = string.IsNullOrEmpty(room.LongName) ? room.Name : room.Name + " (" + room.LongName + ")";
                // A trailing comma after each tuple is legal Python, so the loop needs no special
                // case for the last room.
                Line(sb, "    (u'" + PyEscape(room.GlobalId) + "', u'" + PyEscape(room.Category) + "', u'"
                    + PyEscape(name) + "'),");
            }
            Line(sb, "]");
            Line(sb, "");
            // Digit alphabet for the base-64 encoding of IFC GlobalIds; its order decides each
            // output character, so it must not be reordered.
            Line(sb, "_CHARS = '0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$'");
            Line(sb, "");
            // Writes value as exactly length digits, most significant first, by prepending value
            // modulo 64 and dividing by 64; for example 255 with length 2 gives 63, the last
            // character, then 3, so '3$'. Anything beyond length digits is dropped.
            Line(sb, "def _b64(value, length):");
            Line(sb, "    result = ''");
            Line(sb, "    for _ in range(length):");
            Line(sb, "        result = _CHARS[value % 64] + result");
            Line(sb, "        value = value // 64");
            Line(sb, "    return result");
            Line(sb, "");
            // Turns the 32 hex digits of a Revit export GUID into 16 bytes and packs them as one
            // byte in 2 digits followed by five 3-byte groups in 4 digits each, giving 2 + 5 × 4 =
            // 22 characters.
            Line(sb, "def _to_ifc_guid(guid):");
            Line(sb, "    # System.Guid -> 22-символьный IFC GlobalId");
            Line(sb, "    h = str(guid).replace('-', '').lower()");
            Line(sb, "    bs = [int(h[i:i + 2], 16) for i in range(0, 32, 2)]");
            Line(sb, "    result = _b64(bs[0], 2)");
            // i takes 1, 4, 7, 10 and 13, so the groups cover bytes 1 to 15 exactly; each 24-bit
            // group fits 4 digits because 64 to the fourth power equals 2 to the 24th.
            Line(sb, "    for i in range(1, 16, 3):");
            Line(sb, "        result += _b64((bs[i] << 16) | (bs[i + 1] << 8) | bs[i + 2], 4)");
            Line(sb, "    return result");
            Line(sb, "");
            Line(sb, "# категории, к которым привязывается параметр");
            Line(sb, "_SPACE_CATEGORIES = [BuiltInCategory.OST_Rooms, BuiltInCategory.OST_MEPSpaces]");
            Line(sb, "");
            // Returns None instead of raising when the document lacks the category, so callers
            // simply skip it.
            Line(sb, "def _get_category(doc, bic):");
            Line(sb, "    try:");
            Line(sb, "        return doc.Settings.Categories.get_Item(bic)");
            Line(sb, "    except:");
            Line(sb, "        return None");
            Line(sb, "");
            // Prefers the newer spec-type constructor and falls back to ParameterType.Text when
            // SpecTypeId is missing or its call throws.
            Line(sb, "def _create_definition_options():");
            Line(sb, "    # текстовый тип параметра: новый API (ForgeTypeId) либо старый (ParameterType)");
            Line(sb, "    if SpecTypeId is not None:");
            Line(sb, "        try:");
            Line(sb, "            return ExternalDefinitionCreationOptions(PARAM_NAME, SpecTypeId.String.Text)");
            Line(sb, "        except:");
            Line(sb, "            pass");
            Line(sb, "    return ExternalDefinitionCreationOptions(PARAM_NAME, ParameterType.Text)");
            Line(sb, "");
            // Tries the IFC group through the newer group id, then through the older enum, and
            // finally inserts with no group; the first success wins, and the last call's result is
            // returned as is.
            Line(sb, "def _insert_binding(bindings, definition, binding):");
            Line(sb, "    if GroupTypeId is not None:");
            Line(sb, "        try:");
            Line(sb, "            if bindings.Insert(definition, binding, GroupTypeId.Ifc):");
            Line(sb, "                return True");
            Line(sb, "        except:");
            Line(sb, "            pass");
            Line(sb, "    if BuiltInParameterGroup is not None:");
            Line(sb, "        try:");
            Line(sb, "            if bindings.Insert(definition, binding, BuiltInParameterGroup.PG_IFC):");
            Line(sb, "                return True");
            Line(sb, "        except:");
            Line(sb, "            pass");
            Line(sb, "    return bindings.Insert(definition, binding)");
            Line(sb, "");
            // Returns True when the parameter exists or was just bound, which tells the caller to
            // regenerate the document before writing values.
            Line(sb, "def _ensure_room_parameter(doc, app, report):");
            Line(sb, "    # Проверяет наличие параметра PARAM_NAME у помещений;");
            Line(sb, "    # при отсутствии создает общий параметр в группе PSET_NAME");
            Line(sb, "    # и привязывает его к категориям помещений/пространств.");
            Line(sb, "    bindings = doc.ParameterBindings");
            Line(sb, "");
            Line(sb, "    # параметр уже объявлен в проекте — при необходимости дополняем привязку");
            // Scans every parameter binding for a definition with this name; only the first match
            // is handled, because the loop returns inside it.
            Line(sb, "    it = bindings.ForwardIterator()");
            Line(sb, "    it.Reset()");
            Line(sb, "    while it.MoveNext():");
            Line(sb, "        definition = it.Key");
            Line(sb, "        if definition.Name != PARAM_NAME:");
            Line(sb, "            continue");
            Line(sb, "        binding = it.Current");
            Line(sb, "        changed = False");
            Line(sb, "        for bic in _SPACE_CATEGORIES:");
            Line(sb, "            cat = _get_category(doc, bic)");
            // Categories already in the binding are left alone, so ReInsert runs only when at
            // least one room or space category was added.
            Line(sb, "            if cat is not None and not binding.Categories.Contains(cat):");
            Line(sb, "                binding.Categories.Insert(cat)");
            Line(sb, "                changed = True");
            Line(sb, "        if changed:");
            Line(sb, "            bindings.ReInsert(definition, binding)");
            Line(sb, "            report.append(u\"Параметр '{0}' привязан к категориям помещений\".format(PARAM_NAME))");
            // An existing parameter counts as success even when no category was missing.
            Line(sb, "        return True");
            Line(sb, "");
            Line(sb, "    # параметра нет — создаем общий параметр (нужен файл общих параметров)");
            // The application's shared parameter file path may be changed below, so the old value
            // is kept for the finally block.
            Line(sb, "    old_spf = app.SharedParametersFilename");
            Line(sb, "    try:");
            Line(sb, "        spfile = None");
            // The current shared parameter file is reused when its path is set and exists;
            // otherwise, or when opening it gives None, a file in the temp folder is used.
            Line(sb, "        if old_spf and os.path.exists(old_spf):");
            Line(sb, "            spfile = app.OpenSharedParameterFile()");
            Line(sb, "        if spfile is None:");
            Line(sb, "            tmp = os.path.join(tempfile.gettempdir(), 'FireCategories_SharedParameters.txt')");
            // An empty file is created on first use so OpenSharedParameterFile has a file to open,
            // and the same file is reused on later runs.
            Line(sb, "            if not os.path.exists(tmp):");
            Line(sb, "                f = open(tmp, 'w')");
            Line(sb, "                f.close()");
            Line(sb, "            app.SharedParametersFilename = tmp");
            Line(sb, "            spfile = app.OpenSharedParameterFile()");
            Line(sb, "        if spfile is None:");
            Line(sb, "            report.append(u'Не удалось открыть файл общих параметров')");
            Line(sb, "            return False");
            Line(sb, "");
            // Group and definition are looked up by name before creating, so repeated runs reuse
            // those already in the file.
            Line(sb, "        group = spfile.Groups.get_Item(PSET_NAME)");
            Line(sb, "        if group is None:");
            Line(sb, "            group = spfile.Groups.Create(PSET_NAME)");
            Line(sb, "        definition = group.Definitions.get_Item(PARAM_NAME)");
            Line(sb, "        if definition is None:");
            Line(sb, "            definition = group.Definitions.Create(_create_definition_options())");
            Line(sb, "");
            // The binding is an instance binding over whichever room and space categories the
            // document actually has.
            Line(sb, "        catset = app.Create.NewCategorySet()");
            Line(sb, "        for bic in _SPACE_CATEGORIES:");
            Line(sb, "            cat = _get_category(doc, bic)");
            Line(sb, "            if cat is not None:");
            Line(sb, "                catset.Insert(cat)");
            Line(sb, "        binding = app.Create.NewInstanceBinding(catset)");
            Line(sb, "");
            Line(sb, "        if _insert_binding(bindings, definition, binding):");
            Line(sb, "            report.append(u\"Создан параметр помещений '{0}' (группа '{1}')\".format(PARAM_NAME, PSET_NAME))");
            Line(sb, "            return True");
            Line(sb, "        report.append(u\"Не удалось привязать параметр '{0}' к помещениям\".format(PARAM_NAME))");
            Line(sb, "        return False");
            // The previous path is put back only when one was set, whether the function returned
            // or raised.
            Line(sb, "    finally:");
            Line(sb, "        if old_spf:");
            Line(sb, "            app.SharedParametersFilename = old_spf");
            Line(sb, "");
            // Resolved when the graph runs, against the document Dynamo currently has open.
            Line(sb, "doc = DocumentManager.Instance.CurrentDBDocument");
            Line(sb, "app = doc.Application");
            Line(sb, "");
            Line(sb, "# Все помещения модели: IFC GlobalId -> элемент");
            Line(sb, "spaces = {}");
            // Each spatial element gets an entry under the GlobalId computed from its export id;
            // when two keys coincide, the later element replaces the earlier.
            Line(sb, "for el in FilteredElementCollector(doc).OfClass(SpatialElement):");
            Line(sb, "    spaces[_to_ifc_guid(ExportUtils.GetExportId(doc, el.Id))] = el");
            Line(sb, "    # если GUID сохранен в параметре IfcGUID (настройка экспорта IFC) — учитываем и его");
            Line(sb, "    p = el.LookupParameter('IfcGUID')");
            // An element with a non-empty IfcGUID value is also findable under that value, so one
            // room can match under two keys.
            Line(sb, "    if p and p.HasValue and p.AsString():");
            Line(sb, "        spaces[p.AsString()] = el");
            Line(sb, "");
            Line(sb, "report = []");
            // All changes go into Dynamo's managed transaction; the finally block closes it even
            // when a step throws, so the document is not left inside an open transaction.
            Line(sb, "TransactionManager.Instance.EnsureInTransaction(doc)");
            Line(sb, "try:");
            Line(sb, "    # при отсутствии параметра (и группы свойств) — создаем их");
            Line(sb, "    if _ensure_room_parameter(doc, app, report):");
            Line(sb, "        doc.Regenerate()  # чтобы параметр появился у элементов");
            // Rooms are processed in list order, and each produces exactly one report line,
            // whether written or skipped.
            Line(sb, "    for guid, category, name in ROOMS:");
            // Lookup is an exact string match, so the GlobalId from the IFC data must agree in
            // case and every character.
            Line(sb, "        el = spaces.get(guid)");
            Line(sb, "        if el is None:");
            Line(sb, "            report.append(u'{0} [{1}]: помещение с таким GlobalId не найдено'.format(name, guid))");
            Line(sb, "            continue");
            // LookupParameter matches by name, so a freshly created parameter is found only after
            // the regeneration above.
            Line(sb, "        p = el.LookupParameter(PARAM_NAME)");
            Line(sb, "        if p is None:");
            Line(sb, "            report.append(u\"{0} [{1}]: у помещения нет параметра '{2}'\".format(name, guid, PARAM_NAME))");
            Line(sb, "            continue");
            // Read-only parameters are reported and skipped instead of being set.
            Line(sb, "        if p.IsReadOnly:");
            Line(sb, "            report.append(u\"{0} [{1}]: параметр '{2}' доступен только для чтения\".format(name, guid, PARAM_NAME))");
            Line(sb, "            continue");
            // The category code is written as plain text, so a room with category В1 gets the
            // value В1.
            Line(sb, "        p.Set(category)");
            Line(sb, "        report.append(u\"{0} [{1}]: '{2}' = '{3}'\".format(name, guid, PARAM_NAME, category))");
            Line(sb, "finally:");
            Line(sb, "    TransactionManager.Instance.TransactionTaskDone()");
            Line(sb, "");
            // OUT carries the report list to the Watch node that the graph connects to this node's
            // output.
            Line(sb, "OUT = report");
            // The returned text is raw Python; it is JSON-escaped only inside BuildDynJson.
            return sb.ToString();
        }

        /// <summary>Оборачивает Python-скрипт в минимальный граф .dyn с нодой просмотра.</summary>
        private static string BuildDynJson(string graphName, string pythonCode)
        {
            // Each id is a fresh 32-digit hex string, keeping the graph, both nodes, their ports
            // and the connector distinct; the Python and Watch ids are reused below to tie node
            // views to nodes.
            string idGraph = NewId();
            string idPython = NewId();
            string idInput = NewId();
            string idOutput = NewId();
            string idWatch = NewId();
            string idWatchIn = NewId();
            string idWatchOut = NewId();
            string idConnector = NewId();

            StringBuilder sb = new StringBuilder();
            Line(sb, "{");
            Line(sb, "  \"Uuid\": \"" + idGraph + "\",");
            Line(sb, "  \"IsCustomNode\": false,");
            Line(sb, "  \"Description\": \"Запись категорий помещений, рассчитанных в FireCategories\",");
            Line(sb, "  \"Name\": \"" + JsonEscape(graphName) + "\",");
            Line(sb, "  \"ElementResolver\": { \"ResolutionMap\": {} },");
            Line(sb, "  \"Inputs\": [],");
            Line(sb, "  \"Outputs\": [],");
            Line(sb, "  \"Nodes\": [");
            Line(sb, "    {");
            Line(sb, "      \"ConcreteType\": \"PythonNodeModels.PythonNode, PythonNodeModels\",");
            Line(sb, "      \"NodeType\": \"PythonScriptNode\",");
            // The whole script becomes one JSON string: newlines turn into \n and quotes and
            // backslashes are escaped, including those PyEscape already added, so Dynamo reads
            // back the exact Python text.
            Line(sb, "      \"Code\": \"" + JsonEscape(pythonCode) + "\",");
            // The node runs under the CPython3 engine, so the generated script must be valid
            // Python 3.
            Line(sb, "      \"Engine\": \"CPython3\",");
            Line(sb, "      \"EngineName\": \"CPython3\",");
            Line(sb, "      \"VariableInputPorts\": true,");
            Line(sb, "      \"Id\": \"" + idPython + "\",");
            Line(sb, "      \"Inputs\": [");
            Line(sb, "        {");
            Line(sb, "          \"Id\": \"" + idInput + "\",");
            Line(sb, "          \"Name\": \"IN[0]\",");
            Line(sb, "          \"Description\": \"Input #0\",");
            Line(sb, "          \"UsingDefaultValue\": false,");
            Line(sb, "          \"Level\": 2,");
            Line(sb, "          \"UseLevels\": false,");
            Line(sb, "          \"KeepListStructure\": false");
            Line(sb, "        }");
            Line(sb, "      ],");
            Line(sb, "      \"Outputs\": [");
            Line(sb, "        {");
            Line(sb, "          \"Id\": \"" + idOutput + "\",");
            Line(sb, "          \"Name\": \"OUT\",");
            Line(sb, "          \"Description\": \"Result of the python script\",");
            Line(sb, "          \"UsingDefaultValue\": false,");
            Line(sb, "          \"Level\": 2,");
            Line(sb, "          \"UseLevels\": false,");
            Line(sb, "          \"KeepListStructure\": false");
            Line(sb, "        }");
            Line(sb, "      ],");
            Line(sb, "      \"Replication\": \"Disabled\",");
            Line(sb, "      \"Description\": \"Runs an embedded Python script.\"");
            Line(sb, "    },");
            Line(sb, "    {");
            Line(sb, "      \"ConcreteType\": \"CoreNodeModels.Watch, CoreNodeModels\",");
            Line(sb, "      \"WatchWidth\": 315.0,");
            Line(sb, "      \"WatchHeight\": 200.0,");
            Line(sb, "      \"Id\": \"" + idWatch + "\",");
            Line(sb, "      \"NodeType\": \"ExtensionNode\",");
            Line(sb, "      \"Inputs\": [");
            Line(sb, "        {");
            Line(sb, "          \"Id\": \"" + idWatchIn + "\",");
            Line(sb, "          \"Name\": \"\",");
            Line(sb, "          \"Description\": \"Node to show output from\",");
            Line(sb, "          \"UsingDefaultValue\": false,");
            Line(sb, "          \"Level\": 2,");
            Line(sb, "          \"UseLevels\": false,");
            Line(sb, "          \"KeepListStructure\": false");
            Line(sb, "        }");
            Line(sb, "      ],");
            Line(sb, "      \"Outputs\": [");
            Line(sb, "        {");
            Line(sb, "          \"Id\": \"" + idWatchOut + "\",");
            Line(sb, "          \"Name\": \"\",");
            Line(sb, "          \"Description\": \"Node output\",");
            Line(sb, "          \"UsingDefaultValue\": false,");
            Line(sb, "          \"Level\": 2,");
            Line(sb, "          \"UseLevels\": false,");
            Line(sb, "          \"KeepListStructure\": false");
            Line(sb, "        }");
            Line(sb, "      ],");
            Line(sb, "      \"Replication\": \"Disabled\",");
            Line(sb, "      \"Description\": \"Visualizes a node's output\"");
            Line(sb, "    }");
            Line(sb, "  ],");
            // The single connector runs from the Python node's output port to the Watch node's
            // input port, which is how the report reaches the Watch view.
            Line(sb, "  \"Connectors\": [");
            Line(sb, "    {");
            Line(sb, "      \"Start\": \"" + idOutput + "\",");
            Line(sb, "      \"End\": \"" + idWatchIn + "\",");
            Line(sb, "      \"Id\": \"" + idConnector + "\",");
            Line(sb, "      \"IsHidden\": \"False\"");
            Line(sb, "    }");
            Line(sb, "  ],");
            Line(sb, "  \"Dependencies\": [],");
            Line(sb, "  \"NodeLibraryDependencies\": [],");
            Line(sb, "  \"Thumbnail\": \"\",");
            Line(sb, "  \"GraphDocumentationURL\": null,");
            Line(sb, "  \"ExtensionWorkspaceData\": [],");
            Line(sb, "  \"Author\": \"FireCategories\",");
            Line(sb, "  \"Bindings\": [],");
            Line(sb, "  \"View\": {");
            Line(sb, "    \"Dynamo\": {");
            Line(sb, "      \"ScaleFactor\": 1.0,");
            Line(sb, "      \"HasRunWithoutCrash\": false,");
            Line(sb, "      \"IsVisibleInDynamoLibrary\": true,");
            Line(sb, "      \"Version\": \"2.13.1.3887\",");
            // Manual run type means values are written only when the user presses Run, not when
            // the graph is opened.
            Line(sb, "      \"RunType\": \"Manual\",");
            Line(sb, "      \"RunPeriod\": \"1000\"");
            Line(sb, "    },");
            Line(sb, "    \"Camera\": {");
            Line(sb, "      \"Name\": \"Background Preview\",");
            Line(sb, "      \"EyeX\": -17.0,");
            Line(sb, "      \"EyeY\": 24.0,");
            Line(sb, "      \"EyeZ\": 50.0,");
            Line(sb, "      \"LookX\": 12.0,");
            Line(sb, "      \"LookY\": -13.0,");
            Line(sb, "      \"LookZ\": -58.0,");
            Line(sb, "      \"UpX\": 0.0,");
            Line(sb, "      \"UpY\": 1.0,");
            Line(sb, "      \"UpZ\": 0.0");
            Line(sb, "    },");
            Line(sb, "    \"ConnectorPins\": [],");
            Line(sb, "    \"NodeViews\": [");
            Line(sb, "      {");
            Line(sb, "        \"Name\": \"FireCategories: запись категорий\",");
            Line(sb, "        \"ShowGeometry\": true,");
            // Node views refer back to node ids to give each node its caption and canvas position.
            Line(sb, "        \"Id\": \"" + idPython + "\",");
            Line(sb, "        \"IsSetAsInput\": false,");
            Line(sb, "        \"IsSetAsOutput\": false,");
            Line(sb, "        \"Excluded\": false,");
            Line(sb, "        \"X\": 250.0,");
            Line(sb, "        \"Y\": 200.0");
            Line(sb, "      },");
            Line(sb, "      {");
            Line(sb, "        \"Name\": \"Отчет\",");
            Line(sb, "        \"ShowGeometry\": true,");
            Line(sb, "        \"Id\": \"" + idWatch + "\",");
            Line(sb, "        \"IsSetAsInput\": false,");
            Line(sb, "        \"IsSetAsOutput\": false,");
            Line(sb, "        \"Excluded\": false,");
            Line(sb, "        \"X\": 650.0,");
            Line(sb, "        \"Y\": 200.0");
            Line(sb, "      }");
            Line(sb, "    ],");
            Line(sb, "    \"Annotations\": [],");
            Line(sb, "    \"X\": 0.0,");
            Line(sb, "    \"Y\": 0.0,");
            Line(sb, "    \"Zoom\": 1.0");
            Line(sb, "  }");
            Line(sb, "}");
            return sb.ToString();
        }

        /// <summary>Генерирует 32-символьный идентификатор для JSON-графа Dynamo.</summary>
        private static string NewId()
        {
            // Format N gives 32 lowercase hex digits without hyphens.
            return Guid.NewGuid().ToString("N");
        }

        private static void Line(StringBuilder sb, string line)
        {
            // Appends a bare newline rather than Environment.NewLine.
            sb.Append(line).Append('\n');
        }

        /// <summary>Экранирует строку литерала Python (одинарные кавычки).</summary>
        private static string PyEscape(string value)
        {
            // Null and empty both give an empty string, so a missing GlobalId or category becomes
            // u'' in the script.
            if (string.IsNullOrEmpty(value)) return string.Empty;
            // Backslashes are doubled first so the ones added before quotes are not doubled again;
            // for example a'b\c becomes a\'b\\c. Line breaks become spaces because a single-quoted
            // literal cannot span lines.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>Экранирует строку для встраивания в JSON (кода Python и имени графа).</summary>
        private static string JsonEscape(string value)
        {
            // Capacity is the input length plus a small margin for escapes; the builder grows
            // beyond it as needed.
            var sb = new StringBuilder(value.Length + 16);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
