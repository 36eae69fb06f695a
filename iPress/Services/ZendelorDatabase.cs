/*
 * Stores tool details and their force records in a local SQLite database through one shared async
 * connection. Callers await Instance, which opens the connection and creates the five tables
 * before handing out the object; the other methods then work through DB. GetAndUpdateToolInfoAsync
 * keeps one ToolInfo row per serial number and clears that tool's force records when its counters
 * or versions no longer match. Force records are looked up, paged or searched by ToolInfoId, with
 * the highest AllCount first.
 */
using System;
using System.Collections.Generic;
using iPress.Models;
using NuGet.Common;
using SQLite;

namespace iPress.Services
{
    class ZendelorDatabase
    {
        static SQLiteAsyncConnection Database;
        internal SQLiteAsyncConnection DB => Database;
        /// <summary>
        /// The first await constructs the object, whose constructor replaces the static connection,
        /// and then creates any missing tables. Later awaits get the same instance without
        /// repeating this work.
        /// </summary>
        public static readonly AsyncLazy<ZendelorDatabase> Instance = new AsyncLazy<ZendelorDatabase>(async () =>
        {
            var instance = new ZendelorDatabase();
            await Database.CreateTableAsync<VersionInfo>();
            await Database.CreateTableAsync<LocationRecord>();
            await Database.CreateTableAsync<LoginInfo>();
            await Database.CreateTableAsync<ToolInfo>();
            await Database.CreateTableAsync<ToolForceRecord>();
            return instance;
        });
        public ZendelorDatabase()
        {
            Database = new SQLiteAsyncConnection(Constants.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, true);
        }

        /// <summary>
        /// Records are unique per ToolInfoId and AllCount. On a match the stored row is left as is
        /// and only its Id is copied onto force, so a repeated save neither inserts nor updates.
        /// </summary>
        public async System.Threading.Tasks.Task SaveForceRecordAsync(ToolForceRecord force)
        {
            
            var record=await  DB.Table<ToolForceRecord>().FirstOrDefaultAsync(x=>x.ToolInfoId==force.ToolInfoId&&x.AllCount==force.AllCount);
            if(record==null)
            {
                force.Id=0;
                await DB.InsertAsync(force);
            }
            else
            {
                force.Id = record.Id;
            }
        }
        /// <summary>
        /// Force records are deleted first so none remain pointing at the deleted ToolInfoId.
        /// </summary>
        public async System.Threading.Tasks.Task DeleteToolInfoAsync(int toolId)
        {
            await DeleteForceRecordsByToolIdAsync(toolId);
            await DB.DeleteAsync<ToolInfo>(toolId);
        }
        public async System.Threading.Tasks.Task UpdateToolInfoAsync(ToolInfo info)
        {
            await DB.UpdateAsync(info);
        }
        /// <summary>
        /// 获取工具列表
        /// </summary>
        /// <returns>工具信息列表</returns>
        public async System.Threading.Tasks.Task<List<ToolInfo>> GetToolInfoListAsync()
        {
            return await DB.Table<ToolInfo>().OrderBy(x=>x.Name).ToListAsync();
        }
        public async System.Threading.Tasks.Task InsertToolInfoAsync(ToolInfo info)
        {
            await DB.InsertAsync(info);
        }
        /// <summary>
        /// Maps a connected tool to a row. ExpectForce is stored times ten, so 3 becomes 30, and
        /// the tool's Count becomes SubCount; Id is left unset.
        /// </summary>
        private static ToolInfo CreateInfoByTool(Tool tool)
        {
            return new ToolInfo()
            {
                ToolId = tool.Id,
                Sn = tool.Sn,
                Model = tool.Model,
                Name = tool.Name,
                ExpectForce = tool.ExpectForce * 10,
                PCBCount = tool.PCBCount,
                AllCount = tool.AllCount,
                SubCount= tool.Count,
                RatedPresure = tool.RatedPresure,
                SoftVersion = tool.SoftVersion,
                HardVersion = tool.HardVersion,
                UseRatedPresure = tool.UseRatedPresure
            };
        }
        public async System.Threading.Tasks.Task<ToolInfo> GetAndUpdateToolInfoAsync(Tool tool)
        {
            // HC08 tools get a fresh ToolInfo that is never written to the database, so its Id
            // stays at the default.
            if (tool.BleModelType == Tool.BleType.HC08)
            {
                return CreateInfoByTool(tool);
            }
            else
            {
                var list = await DB.Table<ToolInfo>().Where(x => x.Sn == tool.Sn).ToListAsync();
                if (list.Count == 0)
                {
                    var newinfo = CreateInfoByTool(tool);
                    await DB.InsertAsync(newinfo);
                    return newinfo;
                }
                else if (list.Count == 1)
                {
                    var info = list[0];
                    // Stored history is dropped when the gap between PCBCount and AllCount
                    // changes, AllCount went backwards, or a version differs. Example: stored 120
                    // and 100 against a tool at 150 and 130 keeps the records, since the gap is 20
                    // both times and the count rose. A tool at 110 and 90 would clear them.
                    if ((info.PCBCount - info.AllCount) != (tool.PCBCount - tool.AllCount) ||
                        info.AllCount > tool.AllCount || info.SoftVersion != tool.SoftVersion || info.HardVersion != tool.HardVersion)
                    {
                        await DeleteForceRecordsByToolIdAsync(info.Id);
                    }
                    var newinfo = CreateInfoByTool(tool);
                    newinfo.Id = info.Id;
                    await DB.UpdateAsync(newinfo);
                    // Returns the row as now stored, so its counts match the tool as just read.
                    return newinfo;
                }
                else
                {
                    // With more than one row for a serial number, every duplicate is removed along
                    // with its force records, and one new row is inserted.
                    foreach (var x in list)
                    {
                        await DeleteToolInfoAsync(x.Id);
                    }
                    var newinfo = CreateInfoByTool(tool);
                    await DB.InsertAsync(newinfo);
                    return newinfo;
                }
            }
        }
        public async System.Threading.Tasks.Task DeleteForceRecordsByToolIdAsync(int toolid)
        {
            // Parameterized delete; the number of affected rows is written to the console.
            var count = await DB.ExecuteAsync("DELETE FROM [ToolForceRecord] where [ToolInfoId]=?;", toolid);
            System.Console.WriteLine($"已删除工具ID为[{toolid}]的压力数据[{count}]条");
        }
        public async System.Threading.Tasks.Task<int> GetForceRecordCountByToolIdAsync(int toolid)
        {
            return await DB.Table<ToolForceRecord>().Where(x => x.ToolInfoId == toolid).CountAsync();
        }
        public async System.Threading.Tasks.Task<List<ToolForceRecord>> GetForceRecordsByToolIdAsync(int toolid, int page = 0, int pageSize = 100)
        {
            // Pages are zero-based, so page 2 with size 100 skips 200 records and returns the next
            // 100 by descending AllCount.
            return await DB.Table<ToolForceRecord>().Where(x => x.ToolInfoId == toolid).OrderByDescending(x => x.AllCount).Skip(page * pageSize).Take(pageSize).ToListAsync();
        }
        public async System.Threading.Tasks.Task<List<ToolForceRecord>> SearchForceRecordsAsync(
            int toolid, int startCount, int endCount, DateTime startTime, DateTime endTime)
        {
            // All bounds are inclusive, and all five conditions must hold for a record to be
            // returned.
            return await DB.Table<ToolForceRecord>().
                Where(x => x.ToolInfoId == toolid).
                Where(x => x.AllCount >= startCount).
                Where(x => x.AllCount <= endCount).
                Where(x => x.Time >= startTime).
                Where(x => x.Time <= endTime).
                OrderByDescending(x => x.AllCount).ToListAsync();
        }
        /// <summary>
        /// 获取最近的记录（用于生产报表）
        /// </summary>
        public async System.Threading.Tasks.Task<List<ToolForceRecord>> GetLastForceRecordsAsync(int toolid, int startcount, int maxsize)
        {
            // Example: startcount 500 with maxsize 50 returns up to 50 records with AllCount of at
            // most 500, starting from the highest.
            return await DB.Table<ToolForceRecord>().Where(x => x.ToolInfoId == toolid).Where(x => x.AllCount <= startcount).OrderByDescending(x => x.AllCount).Take(maxsize).ToListAsync();
        }
    }
}
