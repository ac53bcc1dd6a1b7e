namespace ZenraTra.General
{
	using System.IO;

	public static class FileTracer
	{
		private static TextWriter txwOpen = null;

		public static void Activate(string sNameBase = null)
		{
			string
				sPath;

			sPath = Path.GetTempPath();
			if (string.IsNullOrEmpty(sNameBase))
				sNameBase = "FileTracer.out";

			sPath = Path.Combine(sPath, sNameBase);
			try
			{
				// The writer of an earlier activation is closed, and tracing is off until the new
				// one is in place.
				if (txwOpen != null)
				{
					TraceHelper.LineWrite = TraceHelper.StringWrite = (s) => { };
					txwOpen.Close();
					txwOpen = null;
				}
				// Any previous trace file is deleted, so each activation starts a fresh file.
				if (File.Exists(sPath))
					File.Delete(sPath);

				TextWriter
					txw = txwOpen = new StreamWriter(sPath);
				// Each write is flushed at once, so the file holds everything written so far even
				// if the process ends early.
				TraceHelper.LineWrite = new TraceHelper.OutputStringLine(
											(s) =>
											{
												txw.WriteLine(s);
												txw.Flush();
											});
				TraceHelper.StringWrite = new TraceHelper.OutputStringLine(
												(s) =>
												{
													txw.Write(s);
													txw.Flush();
												});
			}
			// Intentionally empty, if this fails... tracing will be off.
			catch { }
		}
	}

}
