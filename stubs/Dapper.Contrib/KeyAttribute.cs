// Stand-in for Dapper.Contrib: marks the identity key property used by Get<T> and Insert.
using System;

namespace Dapper
{
	[AttributeUsage(AttributeTargets.Property)]
	public class KeyAttribute : Attribute
	{
	}
}
