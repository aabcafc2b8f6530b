namespace telrara.Objects
{
    /// <summary>
    /// Интерфейс объекта, способного сохранять порядок отображения в каталоге объектов.
    /// </summary>
    public interface IOrderedObject : IObject
    {
        /// <summary>
        /// Position in the object catalog; sortChild with a comparison on Order can apply it to
        /// children.
        /// </summary>
        int Order { get; set; }
    }
}
