// Stand-in for FMODUnity's RuntimeUtils: turns a world position into FMOD's 3D attributes.
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(this Vector3 position)
        {
            return new FMOD.ATTRIBUTES_3D { position = position };
        }
    }
}
