using System;

namespace Табло
{
	/// <summary>
	/// One point of a calibration table: N → V, each sent as two bytes.
	/// </summary>
	class Tarpoint
	{
		public Tarpoint(UInt16 n, UInt16 v)
		{
			this.N = n;
			this.V = v;
		}

		public UInt16 N { get; private set; }

		public UInt16 V { get; private set; }
	}
}
