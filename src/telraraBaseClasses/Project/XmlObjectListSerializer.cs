/*
 * Writes objects with their serializable properties to XML and rebuilds them from it through an
 * object factory. Loading runs in phases. First every object is created and its property text
 * loaded with notifications off. Then parents are linked, all objects are added to the model and
 * object references are restored by id. Last, notifications are switched back on and the model's
 * after-load step runs. References may point to objects in the same file or to objects already in
 * the factory's model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using telrara.Buses;
using telrara.Model;
using telrara.Objects;

namespace telrara.Project
{
    /// <summary>
    /// Сохранение и загрузка списка объектов. Загруженные объекты попадают в модель фабрики объектов.
    /// </summary>
    public abstract class ObjectListSerializer
    {
        public abstract void serialize(List<IObject> objects, Stream stream, Action<int>? progress);

        public abstract void deserialize(Stream stream, Action<int>? progress);
    }

    /// <summary>
    /// XML: &lt;Objects&gt;&lt;Object id="" class="" parent=""&gt;&lt;Property name=""&gt;текст IProperty.ToStorageString()&lt;/Property&gt;...
    /// После загрузки объекты получают родителей, добавляются в модель, ссылки восстанавливаются по идентификаторам,
    /// затем выполняется executeAfterLoad модели.
    /// </summary>
    public class XmlObjectListSerializer : ObjectListSerializer
    {
        private readonly CObjectFactory _factory;

        public XmlObjectListSerializer() : this(null!) { }

        public XmlObjectListSerializer(CObjectFactory factory)
        {
            // Without a factory a new initialized one is created, and loaded objects then go to
            // that factory's model.
            if (factory == null)
            {
                factory = new CObjectFactory();
                factory.initialize();
            }
            _factory = factory;
        }

        public override void serialize(List<IObject> objects, Stream stream, Action<int>? progress)
        {
            // UTF-8 without a byte order mark; CloseOutput false leaves the caller's stream open,
            // for example for copying into a package part.
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartElement("Objects");
                for (int i = 0; i < objects.Count; i++)
                {
                    IObject obj = objects[i];
                    writer.WriteStartElement("Object");
                    writer.WriteAttributeString("id", obj.getId());
                    // Only the short class name is stored, and loading asks the factory for an
                    // object by that name.
                    writer.WriteAttributeString("class", obj.GetType().Name);
                    writer.WriteAttributeString("parent", obj.getParentId());
                    foreach (IProperty p in obj.getProperties().Where(obj.isPropertySerializable))
                    {
                        writer.WriteStartElement("Property");
                        writer.WriteAttributeString("name", p.Name);
                        writer.WriteString(p.ToStorageString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    // Percent after each object; with an empty list the loop never runs, so there
                    // is no division by zero.
                    progress?.Invoke((i + 1) * 100 / objects.Count);
                }
                writer.WriteEndElement();
            }
        }

        public override void deserialize(Stream stream, Action<int>? progress)
        {
            XElement root = XDocument.Load(stream).Root ?? throw new InvalidDataException("Пустой файл объектов");
            List<XElement> elements = root.Elements("Object").ToList();
            var loaded = new List<(IObject obj, string parentId)>();
            var byId = new Dictionary<string, IObject>();
            IModel? model = _factory.Model;
            // Ids from this file take precedence over ids already in the model.
            IObject? find(string id) => byId.TryGetValue(id, out IObject? o) ? o : model?.getObjectById(id);

            for (int i = 0; i < elements.Count; i++)
            {
                XElement e = elements[i];
                IObject obj = _factory.createObject((string?)e.Attribute("class") ?? string.Empty, false);
                // An unknown class is skipped with a warning, and its children then only keep the
                // parent id.
                if (obj == null)
                {
                    LogBus.Logger.Warn($"Неизвестный класс объекта: {(string?)e.Attribute("class")}");
                    continue;
                }
                obj.IsChangeNotificationEnabled = false;
                // Without an id attribute the id assigned by the factory is kept.
                obj.setId((string?)e.Attribute("id") ?? obj.getId());
                foreach (XElement p in e.Elements("Property"))
                    if (obj.getProperty((string?)p.Attribute("name") ?? string.Empty) is ISerializedProperty property)
                        property.load(p.Value);
                // A duplicate id overwrites the earlier entry, so links resolve to the last object
                // with that id.
                byId[obj.getId()] = obj;
                loaded.Add((obj, (string?)e.Attribute("parent") ?? string.Empty));
                // Creation covers up to 80 percent; the final 100 is reported after the link
                // phases.
                progress?.Invoke((i + 1) * 80 / elements.Count);
            }

            foreach ((IObject obj, string parentId) in loaded)
            {
                if (parentId.Length == 0) continue;
                // Parents are attached only after all objects exist, so a child may appear before
                // its parent in the file.
                if (find(parentId) is IObject parent) obj.setParent(parent);
                else obj.setParentId(parentId);
            }
            foreach ((IObject obj, _) in loaded) model?.addObject(obj, false);
            // Runs after every object is in byId and in the model, so references in any direction
            // resolve.
            foreach ((IObject obj, _) in loaded) obj.restorePointers(find);
            foreach ((IObject obj, _) in loaded) obj.IsChangeNotificationEnabled = true;
            // Notifications are already back on when the after-load step runs.
            model?.executeAfterLoad();
            progress?.Invoke(100);
        }
    }
}
