namespace telrara.Exceptions
{
    /// <summary>
    /// Неудача (нет подходящего значения) с поясняющим значением; в списках показывается его текстом.
    /// </summary>
    public class Failure<T>
    {
        public Failure(T value) => Value = value;

        public T Value { get; }

        public override string ToString() => Value?.ToString() ?? string.Empty;
    }
}
