namespace Табло
{
	/// <summary>
	/// The status byte of the board's reply.
	/// </summary>
	enum OperationResult : byte
	{
		Ok = 0,
		Error = 1
	};
}
