namespace GalriTro.Manager
{
    /// <summary>
    /// The entity IDs that the code names, as the entity classes set them.
    /// </summary>
    enum EntityID
    {
        Player = 0,
        Bullet = 3,
        Frozen = 45,
        PortalBullet = 60,
        PowerPortalBullet = 62,
    }
}
