/*
 * Writes Vector3 and Quaternion as consecutive floats on a Message, x, y, z and then w, and reads
 * them back the same way. Reads are sequential, so each Get must come at the point where its Add
 * wrote.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public static class MessageExtensions
    {
        public static Message AddVector3(this Message message, Vector3 value)
        {
            return message.AddFloat(value.x).AddFloat(value.y).AddFloat(value.z);
        }

        public static Vector3 GetVector3(this Message message)
        {
            // C# evaluates arguments left to right, so the floats come back as x, y, z.
            return new Vector3(message.GetFloat(), message.GetFloat(), message.GetFloat());
        }

        public static Message AddQuaternion(this Message message, Quaternion value)
        {
            return message.AddFloat(value.x).AddFloat(value.y).AddFloat(value.z).AddFloat(value.w);
        }

        public static Quaternion GetQuaternion(this Message message)
        {
            return new Quaternion(message.GetFloat(), message.GetFloat(), message.GetFloat(), message.GetFloat());
        }
    }
}
