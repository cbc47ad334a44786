/*
 * Declares late-bound delegate shapes that work entirely through object-typed arguments and
 * results. Instance forms take the target object first, and static forms drop it. Separate shapes
 * cover method calls, construction, attribute reads and writes, and array elements.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;

namespace Fasterflect
{
  public delegate object MethodInvoker(object target, params object[] parameters);
  public delegate object StaticMethodInvoker(params object[] parameters);

  public delegate object ConstructorInvoker(params object[] parameters);

  public delegate object AttributeGetter(object target);
  public delegate object StaticAttributeGetter();

  public delegate void AttributeSetter(object target, object value);
  public delegate void StaticAttributeSetter(object value);

  /// <summary>
  /// The array is passed as object and the element is chosen by an int index, so one delegate shape
  /// serves any element type.
  /// </summary>
  public delegate object ArrayElementGetter(object array, int index);
  public delegate void ArrayElementSetter(object array, int index, object value);
}
