/*
 * Builds queries against LeanCloud storage for the class named after T and returns results as T.
 * Each filter method replaces the wrapped LCQuery with the one the SDK returns and returns this,
 * so calls chain. Count, ToList, FirstOrDefault and Subscribe send the query; found objects are
 * turned into T by LeanCloudUtil.Deserialize. Filter values that are NetObj or NetFile wrappers
 * are unwrapped to their raw SDK objects first.
 */
namespace GameCore {
    using LeanCloud.LiveQuery;
    using LeanCloud.Storage;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// 获取远程服务器上的数据
    /// </summary>
    public class NetQuery<T> where T : NetObj, new() {
        LCQuery<LCObject> rawQuery;
        const string fieldName_objectId = "objectId";

        /// <summary>
        /// The class name on the server is T's short type name, so a T named Player queries the
        /// Player class.
        /// </summary>
        public NetQuery() {
            rawQuery = new LCQuery<LCObject>(typeof(T).Name);
        }
        
        public NetQuery<T> Include(string fieldName) {

            rawQuery = rawQuery.Include(fieldName);
            return this;
        }

        public NetQuery<T> WhereStartsWith(string fieldName, string value) {
            rawQuery = rawQuery.WhereStartsWith(fieldName, value);
            return this;
        }

        public NetQuery<T> WhereContainedIn(IEnumerable<string> idList) {
            rawQuery = rawQuery.WhereContainedIn(fieldName_objectId, idList);
            return this;
        }

        /// <summary>
        /// Matches on objectId, using each wrapper's netId as the id.
        /// </summary>
        public NetQuery<T> WhereContainedIn(IEnumerable<T> list) {
            rawQuery = rawQuery.WhereContainedIn(fieldName_objectId, list.Select(x=>x.netId));
            return this;
        }

        /// <summary>
        /// 获取满足的集合在这个集合的对象
        /// </summary>
        public NetQuery<T> WhereContainedIn(string fieldName, IEnumerable<object> list) {
            // Select is lazy, so each element is unwrapped only when the SDK enumerates the list.
            list = list.Select(TryConvertToRawObj);
            rawQuery = rawQuery.WhereContainedIn(fieldName, list);
            return this;
        }

        /// <summary>
        /// 获取仅包含这个内容的对象
        /// </summary>
        public NetQuery<T> WhereContaines(string fieldName, string value) {
            rawQuery = rawQuery.WhereContains(fieldName, value);
            return this;
        }

        /// <summary>
        /// 获取同时包含这些字符的对象
        /// </summary>
        public NetQuery<T> WhereContainesAll(string fieldName, IEnumerable<object> list) {
            // Elements are unwrapped as in WhereContainedIn, so a list of NetObj matches by their
            // raw objects.
            list = list.Select(TryConvertToRawObj);
            rawQuery = rawQuery.WhereContainsAll(fieldName, list);
            return this;
        }

        /// <summary>
        /// 获取指定id的对象
        /// </summary>
        public NetQuery<T> WhereIsId(string value) {
            rawQuery = rawQuery.WhereEqualTo(fieldName_objectId, value);
            return this;
        }

        /// <summary>
        /// 只获取某些指定的数据
        /// </summary>
        public NetQuery<T> Select(string value) {
            rawQuery = rawQuery.Select(value);
            return this;
        }

        /// <summary>
        /// 获取特定数值的对象
        /// </summary>
        public NetQuery<T> WhereEqualTo(string fieldName, object value) {
            value = TryConvertToRawObj(value);
            rawQuery = rawQuery.WhereEqualTo(fieldName, value);
            return this;
        }

        /// <summary>
        /// 获取不满足特定数值的对象
        /// </summary>
        public NetQuery<T> WhereNotEqualTo(string fieldName, object value) {
            value = TryConvertToRawObj(value);
            rawQuery = rawQuery.WhereNotEqualTo(fieldName, value);
            return this;
        }

        /// <summary>
        /// 正序
        /// </summary>
        public NetQuery<T> OrderBy(string fieldName) {
            rawQuery = rawQuery.OrderByAscending(fieldName);
            return this;
        }

        /// <summary>
        /// 倒序
        /// </summary>
        public NetQuery<T> OrderByDescending(string fieldName) {
            rawQuery = rawQuery.OrderByDescending(fieldName);
            return this;
        }

        /// <summary>
        /// 跳过头部的一批数据
        /// </summary>
        public NetQuery<T> Skip(int count) {
            rawQuery = rawQuery.Skip(count);
            return this;
        }
        
        /// <summary>
        /// 获取固定数量的结果
        /// </summary>
        public NetQuery<T> Take(int count) {
            // Maps to the SDK's Limit, so Skip(20).Take(10) asks for results 21 to 30 of the
            // current order.
            rawQuery = rawQuery.Limit(count);
            return this;
        }

        /// <summary>
        /// NetFile is checked before NetObj, and any other value, null included, passes through as
        /// it is.
        /// </summary>
        object TryConvertToRawObj(object value) {
            if(value is NetFile netFile) {
                return netFile.rawFile;
            }
            if(value is NetObj netObj) {
                return netObj.rawObject;
            }
            return value;
        }
        
        
        /// <summary>
        /// 获取数量
        /// </summary>
        public async Task<int> Count() {
            return await rawQuery.Count();
        }

        /// <summary>
        /// 作为列表返回
        /// </summary>
        public virtual async Task<List<T>> ToList() {
            // Sends the query on each call; the builder keeps its conditions, so it can be run
            // again.
            return (await rawQuery.Find()).Select(x=>LeanCloudUtil.Deserialize<T>(x)).ToList();
        }
        
        /// <summary>
        /// 作为第一个对象返回
        /// </summary>
        public virtual async Task<T> FirstOrDefault() {
            var raw = await rawQuery.First();
            // When nothing matches, the result is default(T), which is null for a class, and no
            // deserialize step runs.
            return raw == null ? default : LeanCloudUtil.Deserialize<T>(raw);
        }

        /// <summary>
        /// 对这个请求建立订阅
        /// </summary>
        public virtual async Task<LCLiveQuery> Subscribe() {
            return await rawQuery.Subscribe();
        }
    }
}
