namespace BinaryBuffers
{
	// The writer that ValueBoxer.ToBinary receives (plist-cil's BinaryPropertyListWriter); the game never writes binary property lists.
	public class BinaryBuffer
	{
	}
}
