/// <summary>
/// The two activation choices a Layer is built with.
/// </summary>
public enum Activation
{
    Relu,
    Sigmoid
}
