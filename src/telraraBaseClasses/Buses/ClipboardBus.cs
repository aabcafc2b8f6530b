using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using telrara.Model;
using telrara.Objects;
using telrara.Project;


namespace telrara.Buses
{
    /// <summary>
    /// Объект - шина данных буфера обмена.
    /// </summary>
    public static class ClipboardBus
    {
        /// <summary>
        /// Записать список объектов в буфер обмена.
        /// </summary>
        /// <param name="objs">Список объектов для записи.</param>
        public static void Write(List<IObject> objs)
        {
            // Any failure while serializing or placing data on the clipboard is reported only by a
            // system sound. The caller gets no exception and cannot tell that nothing was copied.
            try
            {
                using MemoryStream stream = new MemoryStream();
                Serializer.Value.serialize(objs, stream, a => { });
                // Dispatcher.Invoke is synchronous, so SetData finishes before the using block
                // disposes the stream. The clipboard is also touched only on the UI thread,
                // whichever thread calls Write.
                Application.Current.Dispatcher.Invoke(() => Clipboard.SetData("CategoriesObjectXml", stream));
            }
            catch
            {
                System.Media.SystemSounds.Asterisk.Play();
            }
        }

        /// <summary>
        /// Прочитать копии объектов из буфера обмена.
        /// При повторном вызове метода объекты в буфере обмена воссоздаются и являются новыми экземплярами объектов.
        /// При каждом вызове метода созданные копии объектов будут различными.
        /// </summary>
        /// <returns>Список копий сериализованных объектов.</returns>
        public static List<IObject> Read()
        {
            // If the clipboard has no data in this format, or the data is not a MemoryStream,
            // _memoryStream becomes null and Read returns an empty list.
            _memoryStream = Application.Current.Dispatcher.Invoke(() => Clipboard.GetData("CategoriesObjectXml") as MemoryStream);
            return GetLastReadedDuplicate();
        }

        /// <summary>
        /// Получить копии объектов, прочитанные при последнем чтении из буфера обмена.
        /// Метод не обращается к буферу обмена и возвращает один и тот же набор объектов при повторных вызовах.
        /// </summary>
        public static List<IObject> GetLastReadedDuplicate()
        {
            // The shared model is cleared before anything else, so objects returned by an earlier
            // call are dropped from it even when the result is empty.
            _model.clear();
            if (_memoryStream == null) return [];

            // Rewinding is required because the previous deserialization left the position at the
            // end of the stream.
            _memoryStream.Position = 0;
            Serializer.Value.deserialize(_memoryStream, a => { });

            // Links between the restored objects are reconnected only after all of them are in the
            // model.
            _model.restorePointers();

            return _model.getAllObjects();
        }

        /// <summary>
        /// Определить, есть ли в буфере обмена данные объектов.
        /// </summary>
        public static bool IsHaveAnyData()
        {
            // Unlike Read and Write, this call is not marshalled through the dispatcher, so it
            // must run on a thread that may access the clipboard.
            return Clipboard.ContainsData("CategoriesObjectXml");
        }

        /// <summary>
        /// One model is shared by all calls, so each Read or GetLastReadedDuplicate replaces the
        /// objects it holds.
        /// </summary>
        private   static readonly CModel _model = new CModel();
        private   static          MemoryStream? _memoryStream = null;
        private   static readonly Lazy<XmlObjectListSerializer> Serializer = new(() =>
        {
            CObjectFactory objectFactory = new CObjectFactory();

            // The factory is initialized while "Model" points at the private model. The previous
            // value is put back afterwards; if there was none, null is stored.
            IModel? storedModel = ParameterBus.getParameter<IModel>("Model", null);
            ParameterBus.setParameter("Model", _model);
            objectFactory.initialize();
            ParameterBus.setParameter("Model", storedModel);

            return new XmlObjectListSerializer(objectFactory);
        });
    }
}
