/*
 * Loads an interop assembly by name through reflection and creates an instance of one of its
 * classes through the parameterless constructor. It also finds the class's Version property and
 * attaches a handler to one of its events. All of this runs once, in the static constructor. Any
 * failure is swallowed, leaving the remaining fields null. HasSkype and CanIntegrate keep their
 * false values here.
 */
using System;
using System.Reflection;

namespace TurboCharger
{
    static class SkypeIntegration
    {
        private static Assembly assemblySkype = null;
        private static Type hashtypeSkype;
        private static Type[] argumentEmptyTypes = Type.EmptyTypes;
        private static ConstructorInfo constructorSkype = null;
        private static PropertyInfo propVersion;
        private static EventInfo eventCallStatus;
        private static object objectSkype = null;
        public static bool HasSkype = false;
        public static bool CanIntegrate = false;

        static SkypeIntegration()
        {
            try
            {
                assemblySkype = Assembly.Load("Interop.SKYPE4COMLib");
                hashtypeSkype = assemblySkype.GetType("SKYPE4COMLib.SkypeClass");
                constructorSkype = hashtypeSkype.GetConstructor(Type.EmptyTypes);
                objectSkype = constructorSkype.Invoke(null);
                propVersion = hashtypeSkype.GetProperty("Version");

                // The event is picked by its position in the GetEvents array, not by name. Its
                // handler must fit delUserStatus's two object parameters.
                eventCallStatus = hashtypeSkype.GetEvents()[7];
                eventCallStatus.AddEventHandler(objectSkype, new delUserStatus(comSkype_CallStatus));
            }
            catch (Exception)
            {
            }
        }

        public delegate void delUserStatus(object pCall, object Status);

        /// <summary>
        /// Writes the status text to the console.
        /// </summary>
        private static void comSkype_CallStatus(object pCall, object Status)
        {
            Console.WriteLine(Status.ToString());
        }
    }
}
