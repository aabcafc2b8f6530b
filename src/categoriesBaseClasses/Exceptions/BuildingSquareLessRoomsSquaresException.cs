/*
 * Property-bound exception that carries a fixed resource message and exposes the object owning the
 * offending property as its SourceObject.
 */
using telrara.Exceptions;
using telrara.Objects;

namespace categories.Exceptions
{
    public class BuildingSquareLessRoomsSquaresException : PropertyException, ICategoriesException
    {
        public BuildingSquareLessRoomsSquaresException(IProperty buildingSquareProperty) 
            : base(Properties.Resources.BuildingSquareLessRoomsSquaresError, buildingSquareProperty)
        { }

        public IObject SourceObject => Property.LinkedObject;
    }
}
