/*
 * Exposes a shared TeamRepository through the static, assignable Instance field.
 */
namespace GaltaRo.Shared
{
	public class TeamRepository : BaseNotify
	{
    public static TeamRepository Instance = new TeamRepository();
	}
}
