namespace Табло
{
	/// <summary>
	/// The speeds of the board's port; the value is the byte that SetBoudRate sends, the name
	/// holds the speed.
	/// </summary>
	enum BoudRate : byte
	{
		B2400,
		B4800,
		B9600,
		B19200,
		B38400,
		B57600,
		B115200
	};
}
