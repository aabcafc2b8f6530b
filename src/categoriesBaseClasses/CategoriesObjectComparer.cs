/*
 * Orders project objects for display by giving each one a group number. Substance managers and
 * substances come first, then buildings, placements, pipelines and evaporation surfaces, then
 * apparatus and other objects holding a substance, then custom charts. Within a group, objects are
 * ordered by Order when both have one; otherwise, or on a tie, by an alphanumeric comparison of
 * ObviousName. One shared instance is available through GetInstance.
 */
using System.Collections.Generic;
using telrara.Common;
using telrara.Objects;
using categories.BaseClasses;

namespace categories
{
	public class CategoriesObjectComparer: IComparer<IObject>
	{
		public static CategoriesObjectComparer GetInstance()
		{
			return _instance;
		}


		/// <summary>
		/// The same reference gives 0, and a null sorts before any non-null object.
		/// </summary>
		public int Compare(IObject x, IObject y)
		{
			if (ReferenceEquals(x, y))
				return 0;
			if (ReferenceEquals(x, null))
				return -1;
			if (ReferenceEquals(y, null))
				return 1;
			var xint = getCategoriesObjectOrder(x);
			var yint = getCategoriesObjectOrder(y);

			if (xint == yint) {
				var xorderedObject = x as IOrderedObject;
				var yorderedObject = y as IOrderedObject;

				if ((xorderedObject == null) || (yorderedObject == null) || (xorderedObject.Order == yorderedObject.Order)) {
					int result = _alphabeticalStringComparer.Compare(x.ObviousName, y.ObviousName);
					return result;
				}

				else return xorderedObject.Order.CompareTo(yorderedObject.Order);
			}

			else
				return xint.CompareTo(yint);
		}


		private readonly AlphanumericStringComparer _alphabeticalStringComparer = new AlphanumericStringComparer();
		private static readonly CategoriesObjectComparer _instance = new CategoriesObjectComparer();

		/// <summary>
		/// Type checks run top to bottom and the first match wins. So an object holding a substance
		/// that implements both the liquefied-gas and the gas apparatus interfaces gets 202.
		/// Anything unmatched gets 0, the same as a substance manager.
		/// </summary>
		internal static int getCategoriesObjectOrder(object obj)
		{
			if (obj is ISubstanceManager)
			{
				return 0;
			}
			else if (obj is IBurnableSubstance)
			{
				return getSubstanceOrder((IBurnableSubstance)obj);
			}
			else if (obj is IBuilding)
				return 100;
			else if (obj is IPlacement)
				return 110;
			else if (obj is IInPipeline)
				return 111;
			else if (obj is IOutPipeline)
				return 112;
			else if (obj is IEvaporationSurface)
				return 113;
			else if (obj is IObjectWithSubstance owssubst)
			{
				if (owssubst is ITechApparateLiquefiedGas)
					return 202;
				else if (owssubst is ITechApparateGas)
					return 201;
				else if (owssubst is ITechApparateLiquid)
					return 203;
				else if (owssubst is ITechApparateDust)
					return 204;
				else if (owssubst.Substance is ISolid)
					return 205;
				else
					return 206;
			}
			else if (obj is ICustomChart)
				return 300;
			else
				return 0;
		}

		internal static int getSubstanceOrder(IBurnableSubstance substance)
		{
			if (substance is IGas)
				return 1;
			else if (substance is ILiquid)
				return 2;
			else if (substance is IDust)
				return 3;
			else if (substance is ISolid)
				return 4;
			else if (substance == null || substance.H == 0)
				return 5;
			else return 0;
		}
	}
}
