/*
 * Keeps a read-only identification record for an object: name, long name, guid, area, height and a
 * bounding-box string. initialize builds one property object for each value, each bound by ref to
 * its backing field, and registers them with the base object. The public accessors read and write
 * those same fields directly.
 */
using telrara.Objects;
using categories.BaseClasses;
using telrara;
using telrara.Properties;

namespace categories.BIM
{
    public class IfcIdentification : CObject, IIfcIdentification
    {
        private string _guid;
        private string _longName;
        private double _area;
        private double _height;
        private string _bboxData;

		public override void initialize()
        {
            base.initialize();

            // The base class may already hold a Name property, so that one is relabelled and
            // locked rather than added a second time. If there is none, the null check skips this
            // step.
            var name = getProperty("Name");
            if (name != null)
            {
                name.DisplayName = "IFC Name";
                name.MinWidthEditField = 200;
                name.IsReadOnly = true;
            }

            // Each field is passed by ref, so the property object is tied to this instance's
            // storage, not to a copy of the current value.
            CStringProperty longName = new CStringProperty("LongName", this, ref _longName);
            longName.DisplayName = "IFC LongName";
            longName.MinWidthEditField = 200;
            longName.IsReadOnly = true;
            addProperty(longName);

            CStringProperty guid = new CStringProperty("Guid", this, ref _guid);
            guid.DisplayName = "IFC Guid";
            guid.MinWidthEditField = 200;
            guid.IsReadOnly = true;
            addProperty(guid);

            // Area and Height are registered but hidden. The "0.#" format keeps at most one
            // optional decimal, so 12.34 shows as "12.3" and 12.0 as "12".
            CDoubleProperty area = new CDoubleProperty("Area", this, ref _area);
            area.DisplayName = "IFC Area";
            area.MinWidthEditField = 200;
            area.Format = "0.#";
            area.MeasureUnit = Resources.muM2;
            area.IsVisible = false;
            addProperty(area);

            CDoubleProperty height = new CDoubleProperty("Height", this, ref _height);
            height.DisplayName = "IFC Height";
            height.MinWidthEditField = 200;
            height.Format = "0.#";
            height.MeasureUnit = Resources.muMeter;
            height.IsVisible = false;
            addProperty(height);

            // The bounding-box string gets no width or format, only a display name, and it stays
            // hidden.
            CStringProperty bboxData = new CStringProperty("BBoxData", this, ref _bboxData);
            bboxData.DisplayName = "IFC BBox";
            bboxData.IsVisible = false;
            addProperty(bboxData);
        }

        /// <summary>
        /// The fixed default name matches the class name as written.
        /// </summary>
        public override string getDefaultName()
        {
            return "IfcIdentification";
        }

        /// <summary>
        /// These accessors assign the backing fields without going through the registered property
        /// objects.
        /// </summary>
        public string Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        public string LongName
        {
            get
            {
                return _longName;
            }
            set
            {
                _longName = value;
            }
        }

        public double Area
        {
            get
            {
                return _area;
            }
            set
            {
                _area = value;
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        public string BBoxData
        {
            get
            {
                return _bboxData;
            }
            set
            {
                _bboxData = value;
            }
        }
    }
}
