/*
 * Declares status codes and the master cache contracts; each cache is refilled through Reset from
 * an id-keyed dictionary or from a sequence of ModelBase items, and is looked up by FindFromID.
 */
using System.Collections;
using System.Collections.Generic;

namespace BattleServer.Shared.Logic
{
    /// <summary>
    /// Every member from Ok to InternalServerError except 211 uses the standard HTTP number; 211
    /// and the members from Unknown on do not.
    /// </summary>
    public enum HttpStatusCode
    {
        Ok = 200,
        MasterVersionUp = 211,
        BadRequest = 400,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        RequestTimeout = 408,
        InternalServerError = 500,
        Unknown = 210000,
        ConnectionFailed = 210001,
        ParserFailed = 210002,
        ApplicationError = 110001
    }

    public interface IMasterCache<SourceType>
    {
        void Reset(SourceType source);
    }

    public interface IDictionaryMasterCache<TValue> : IEnumerable, IEnumerable<TValue>, IMasterCache<IDictionary<int, TValue>>
    {
        TValue FindFromID(int id);
    }

    public interface IEnumerableMasterCache<TValue> : IEnumerable, IMasterCache<IEnumerable<TValue>>, IEnumerable<TValue>
        where TValue : App.Model.ModelBase
    {
        TValue FindFromID(int id);
    }
}
