/// <summary>
/// The hero's projectile; it flies as Projectile does.
/// </summary>
public class AssassinProjectile : Projectile
{
}
