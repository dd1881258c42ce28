namespace Grid
{
	/// <summary>
	/// Вычисляемое измерение - это формула и её параметры
	/// </summary>
	public class Calculation
	{
		public readonly IMeteringCalculator Calculator;
		public readonly MeteringsRequest3 RequestParams;

		/// <summary>
		/// Both references are stored as they are; the request is not copied.
		/// </summary>
		public Calculation(IMeteringCalculator calculator, MeteringsRequest3 requestParams)
		{
			Calculator = calculator;
			RequestParams = requestParams;
		}
	}
}
