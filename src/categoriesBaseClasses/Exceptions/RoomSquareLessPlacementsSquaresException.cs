/*
 * Property-bound exception that carries a fixed resource message and reports the owner of the
 * offending property through SourceObject.
 */
using telrara.Exceptions;
using telrara.Objects;

namespace categories.Exceptions
{
    public class RoomSquareLessPlacementsSquaresException : PropertyException, ICategoriesException
    {
        public RoomSquareLessPlacementsSquaresException(IProperty roomSquareProperty)
             : base(Properties.Resources.RoomSquareLessPlacementsSquaresError, roomSquareProperty)
        { }

        public IObject SourceObject => Property.LinkedObject;
    }
}
