
/*
 * Command closes the generic Command<T> over itself; CommandBase declares nothing.
 */
namespace GameCore
{
	public class Command : Command<Command>
	{
	}

	public class CommandBase
	{

	}
}
