namespace UnityChan
{
	enum MouseButtonDown
	{
		/// <summary>
		/// Values match Unity's mouse button indices: left 0, right 1, middle 2.
		/// </summary>
		MBD_LEFT,
		MBD_RIGHT,
		MBD_MIDDLE
	}
}
