using UnityEngine;
using System.Collections.Generic;
using BattleServer.Shared.UnityWrap;

namespace App.Controller
{
    /**
     * Simple serializer for passing arguments into controllers
     */
    public class ControllerRequest
    {
		protected Dictionary<string, object> parameters = new Dictionary<string, object>();

		/**
		 * Creates a dictionary of the parameters to pass into the controller.
		 *
		 * Valid Usage: ControllerRequest.Create('param_1', 'value', 'param_2', 1.2f)
		 */
		public static ControllerRequest Create(params object[] args)
		{
			var doc = new ControllerRequest();

			// An odd count returns null, and callers must handle that before calling Get or Set.
			if (args.Length % 2 != 0)
			{
				DebugWrap.LogError("Tween Error: ControllerRequest requires an even number of arguments!");
				return null;
			}

			for (int i = 0; i < args.Length - 1; i += 2)
			{
				// Keys come from ToString(). A repeated key keeps the later value because Set
				// overwrites.
				doc.Set(args[i].ToString(), args[i + 1]);
			}

			return doc;
		}

		/**
		 * Set additional parameters into the controller.
		 */
		public void Set(string key, object val)
		{
			this.parameters[key] = val;
		}

		public void Set<T>(string key, T val)
		{
			this.parameters[key] = val;
		}

        public T Get<T>(string key)
        {
            object result;
            parameters.TryGetValue(key, out result);

            // A missing key, a null value and a wrong type all give default(T). For an int this is
            // 0, which cannot be told apart from a stored 0.
            if (result != null && result is T)
            {
                return (T)result;
            }
			
            return default(T);
        }

		public bool Has(string key)
		{
			return this.parameters.ContainsKey(key);
		}
	}
}
