/*
 * Exception built from a placement: the message is the placement's name followed by fixed text,
 * and the placement becomes SourceObject.
 */
using telrara.Objects;
using categories.BaseClasses;
using System;

namespace categories.Exceptions
{
    public class PlaceDistanceNotDefinedException : Exception, ICategoriesException
    {
        public IObject SourceObject { get; protected set; }

        public PlaceDistanceNotDefinedException(IPlacement placement)
            : base(placement.Name + ": Не указано расстояние до соседнего участка")
        {
            SourceObject = placement;
        }
    }
}
