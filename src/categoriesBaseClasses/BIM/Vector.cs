using System.Xml.Serialization;

namespace categories.BIM
{
	/// <summary>
	/// Вектор BCF 2.1 (координаты X, Y, Z).
	/// </summary>
	public class Vector
	{
		/// <summary>Координата X</summary>
		[XmlElement]
		public double X { get; set; }

		/// <summary>Координата Y</summary>
		[XmlElement]
		public double Y { get; set; }

		/// <summary>Координата Z</summary>
		[XmlElement]
		public double Z { get; set; }
	}
}
