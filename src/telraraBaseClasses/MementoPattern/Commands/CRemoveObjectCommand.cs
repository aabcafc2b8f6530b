/*
 * Deletes the objects listed in serialized XML by sending a DELETE_OBJECT query on the message
 * bus; its inverse is a CCreateObjectCommand over the same bytes.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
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
    public class CRemoveObjectCommand : ICommand
    {
        byte[] _xml_data;

        public CRemoveObjectCommand(byte[] xml_data)
        {
            _xml_data = xml_data;
        }

        public void Execute()
        {
            List<string> queues = new List<string>(); ;
            foreach (string id in GetObjectsIDs())
                queues.Add(id);

            // The model comes from ParameterBus under the name Model; if it is absent, every id
            // resolves to null and the query is sent with an empty list.
            IModel model = ParameterBus.getParameter<IModel>("Model", null);
            // Ids with no matching object are dropped rather than passed on as nulls.
            CQuery query = new CQuery((int)QueryCode.DELETE_OBJECT, "Objects", queues.Select(id => model?.getObjectById(id)).Where(o => o != null).ToList());
            query.setParameter("IsShowQueryDialog", false);
            MessageBus.sendQuery(query);
        }

        public List<string> GetObjectsIDs()
        {
            // Uses the same scan as CCreateObjectCommand: the id attribute of every Object
            // element, in document order.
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

        public ICommand CreateUnexecuteCommand()
        {
            return new CCreateObjectCommand(_xml_data);
        }
    }
}
