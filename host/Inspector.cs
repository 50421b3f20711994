// Plays the Unity inspector's part for the scene: sets serialised fields, private ones included,
// by name. A dotted path reaches into a serialised struct or class ("statUI.levelText").
using System.Reflection;

public static class Inspector
{
    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static T Set<T>(this T target, string path, object value) where T : class
    {
        SetPath(target, path.Split('.'), 0, value);
        return target;
    }

    public static object Get(object target, string path)
    {
        foreach (string name in path.Split('.'))
            target = Field(target.GetType(), name).GetValue(target);
        return target;
    }

    static object SetPath(object target, string[] names, int index, object value)
    {
        FieldInfo field = Field(target.GetType(), names[index]);
        if (index == names.Length - 1)
            field.SetValue(target, value);
        else
            field.SetValue(target, SetPath(field.GetValue(target), names, index + 1, value));
        return target;
    }

    static FieldInfo Field(System.Type type, string name)
    {
        for (System.Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(name, Flags | BindingFlags.DeclaredOnly);
            if (field != null) return field;
        }
        throw new System.MissingFieldException(type.Name, name);
    }
}
