/*
 * Empty base type for the data passed when constructing an entity.
 */
namespace Jalromex.Entities
{
	public class EntityInitialisation
	{
		public EntityInitialisation()
		{
		}
	}
}
