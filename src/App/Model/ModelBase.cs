/*
 * Base for models. It looks up a public property or field by name via reflection, logs public
 * fields, and detects changes by comparing JSON encodings. Overriding GetSearchTarget redirects
 * name lookup to another object.
 */
using System;
using BattleServer.Shared.Util;
using System.Reflection;
using App.Model;
using BattleServer.Shared.UnityWrap;

namespace App.Model
{

    [Serializable]
    public abstract class ModelBase
    {
        protected ModelBase()
        {
        }

        /* 名前で値を取得する */
        public object GetByName(string name)
        {
            object obj = GetSearchTarget();
            var t = obj.GetType();
            // A property of that name takes precedence over a field. If neither exists, the field
            // lookup yields null and GetValue throws.
            var p = t.GetProperty(name);
            if (p != null)
            {
                return p.GetGetMethod().Invoke(obj, null);
            }
            var f = t.GetField(name);
            return f.GetValue(obj);
        }

        /* 名前で値を取得する用のObjectを取得する */
        protected virtual object GetSearchTarget()
        {
            return this;
        }

		public void DebugPrint()
		{
			FieldInfo[] infos = this.GetType().GetFields();
			foreach (FieldInfo info in infos) {
				DebugWrap.Log(info.Name + ":" + info.GetValue(this), false);
			}
		}

        public virtual bool IsChanged(ModelBase model)
        {
            string thisJson = BattleServer.Shared.Util.Util.JsonEncode(this);
            string otherJson = BattleServer.Shared.Util.Util.JsonEncode(model);
            // Any difference in the encoded text counts as a change.
            return thisJson != otherJson;
        }
    }
}
