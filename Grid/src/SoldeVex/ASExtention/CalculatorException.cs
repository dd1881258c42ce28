/*
 * Carries a message for errors raised by the formula calculator classes.
 */
using System;

namespace SoldeVex.ASExtention
{
	internal class CalculatorException : Exception
	{
		public CalculatorException(string str)
			: base(str)
		{
		}
	}
}
