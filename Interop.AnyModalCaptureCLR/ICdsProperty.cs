/*
 * Declares a named property whose type is reported as a CdsPropertyTypes value; the value can be
 * read or written as a string or through typed int, float, bool and IObjectId accessors.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("AF752786-8503-459E-A0F1-A7A8AA4822EA")]
    public interface ICdsProperty : IRefObject, IDisposable
    {
        string name { get; }
        CdsPropertyTypes type { get; }
        string value { get; set; }
        int getIntValue();
        float getFloatValue();
        bool getBooleanValue();
        IObjectId getObjectIdValue();
        void setValue(int value);
        void setValue(float value);
        void setValue(bool value);
        void setObjectIdValue(IObjectId value);
    }
}
