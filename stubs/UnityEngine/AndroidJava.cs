// Stand-in for Unity's bridge to Android's Java classes: a Java class is the stand-in C# class of
// the same full name in this library (stubs/Android); a class the device lacks throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly Type type;

		public AndroidJavaObject(string className, params object[] args)
		{
			type = typeof(AndroidJavaObject).Assembly.GetType(className) ?? throw new Exception("java.lang.ClassNotFoundException: " + className);
		}

		public void CallStatic(string methodName, params object[] args) { type.GetMethod(methodName).Invoke(null, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return (T)type.GetMethod(methodName).Invoke(null, args); }
		public T GetStatic<T>(string fieldName) { return (T)type.GetField(fieldName).GetValue(null); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
