/// <summary>
/// Bird models: Bullet birds fly in battle, Lobby birds sit on the lobby hero (persons config
/// "type" attribute: "bullet" or "lobby").
/// </summary>
public enum BirdType
{
    Bullet,
    Lobby,
}
