namespace categories.Exceptions {
    public interface ICategoriesException : System.Runtime.InteropServices._Exception {
        telrara.Objects.IObject SourceObject { get; }
    }
}
