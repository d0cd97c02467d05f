using System.Reflection;
using Vagrus.Data;

/// <summary>
/// A modifier function by name: the TweakFunctions method of that name taking (ref int, int).
/// </summary>
public class Method : AirTableItem<Method>
{
	public string name = "";

	public override string GetName() => name;

	public void CallAction(ref int input, int value)
	{
		MethodInfo method = typeof(TweakFunctions).GetMethod(name, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(int).MakeByRefType(), typeof(int) }, null);
		if (method == null) { UnityEngine.Debug.LogError("Method not found: " + name); return; }
		object[] args = { input, value };
		method.Invoke(null, args);
		input = (int)args[0];
	}
}
