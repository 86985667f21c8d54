/*
 * An Exception that carries only a message and adds no fields.
 */
using System;

namespace App.Service
{
	/// <summary>
	/// レスポンスを解釈できなかったときの例外
	/// </summary>
	public class ServiceException : Exception
	{
		public ServiceException(string message)
			: base (message)
		{
		}
	}
}
