/*
 * Carries one path string, fixed at construction and readonly afterwards.
 */
using System;

namespace App.Service
{
	/// <summary>
	/// リクエストメソッドとアクセスパスの関連づけ
	/// </summary>
	public class UrlPathAttribute : Attribute
	{
		public readonly string path;

		public UrlPathAttribute(string path)
		{
			this.path = path;
		}
	}
}
