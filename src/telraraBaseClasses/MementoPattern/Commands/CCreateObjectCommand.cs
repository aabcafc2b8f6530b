/*
 * Captures a set of objects as serialized XML bytes and replays them through
 * XmlObjectListSerializer. Its inverse is a CRemoveObjectCommand built on the same bytes, and that
 * command's inverse is this one again.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using telrara.Project;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;

namespace MementoPattern.Commands
{
    public class CCreateObjectCommand : ICommand
    {
        byte[] _xml_data;

        public CCreateObjectCommand(List<IObject> objects)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new XmlObjectListSerializer().serialize(objects, stream, null);
                // The snapshot is taken at construction, so later changes to the objects are not
                // recorded.
                _xml_data = stream.ToArray();
            }
        }

        public CCreateObjectCommand(byte[] xml_data)
        {
            _xml_data = xml_data;
        }

        public void Execute()
        {
            using (MemoryStream stream = new MemoryStream(_xml_data))
                new XmlObjectListSerializer().deserialize(stream, null);
        }

        public ICommand CreateUnexecuteCommand()
        {
            return new CRemoveObjectCommand(_xml_data);
        }

        public List<string> GetObjectsIDs()
        {
            List<string> ids = new List<string>();
            using (MemoryStream stream = new MemoryStream(_xml_data))
            using (XmlReader xmlReader = XmlReader.Create(stream))
                while (xmlReader.Read())
                    if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "Object"))
                    {
                        string id = xmlReader.GetAttribute("id");
                        ids.Add(id);
                    }
            return ids;
        }
    }
}
