/// <summary>
/// Kind of model an EntityLoader builds: a single prefab (Basic), a prefab made of parts
/// (Complex), or the placeholder shown while nothing valid is loaded (Invalid).
/// </summary>
public enum ModelType
{
    Invalid,
    Basic,
    Complex,
}
