/*
 * Initialisation data giving a Dynamic entity its sprite width and height, 32 by default.
 */
namespace Jalromex.Entities
{
	public class EI_Dynamic : EntityInitialisation
	{
		public int		mWidth = 32;
		public int		mHeight = 32;

		public EI_Dynamic()
		{
		}
	}
}
