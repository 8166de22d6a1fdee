/*
 * Zenject factory that produces PlayerData by casting what the injected PlayerDataLoader creates.
 */
using Zenject;

public class PlayerDataFactory : IFactory<PlayerData>
{
    [Inject] PlayerDataLoader playerDataLoader;
    
    public PlayerData Create()
    {
        return (PlayerData)playerDataLoader.Create();
    }
}
