/*
 * Abstract base for the MF parameter blocks; its protected constructor lets only derived classes
 * create instances.
 */
namespace com.mivolix.pos.driver
{
	public abstract class MF : Struct
	{
		protected MF()
		{
		}
	}
}
