using System;
using System.IO;
using BPMSoft.Core;
using BPMSoft.Core.Entities;
using Talneren.Numerator.BpmOnline;

/// <summary>
/// Plays the host platform for the numerator (parts 004 + 014) on the database named by TALNEREN_DB.
/// </summary>
static class NumeratorExample
{
    /// <summary>
    /// numerator-save &lt;schema&gt; &lt;settings.json&gt;: saves the schema's numerator settings.
    /// </summary>
    public static int Save(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: numerator-save <schema> <settings.json>");
            return 1;
        }
        NumeratorSettingStorage.SaveSettings(args[0], File.ReadAllText(args[1]), Program.Connect());
        Console.WriteLine("saved numerator settings of " + args[0]);
        return 0;
    }

    /// <summary>
    /// numerator-insert &lt;schema&gt; [Column=Value ...]: inserts a record as the platform does,
    /// numbering it first, and prints the values of the inserted record.
    /// </summary>
    public static int Insert(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: numerator-insert <schema> [Column=Value ...]");
            return 1;
        }
        UserConnection userConnection = Program.Connect();
        EntitySchema schema = userConnection.EntitySchemaManager.GetInstanceByName(args[0]);
        BPMSoft.Core.Entities.Entity entity = schema.CreateEntity(userConnection);
        for (int i = 1; i < args.Length; i++)
        {
            string[] pair = args[i].Split('=', 2);
            entity.SetColumnValue(pair[0], Guid.TryParse(pair[1], out Guid id) ? id : (object)pair[1]);
        }
        InsertingEntityNumeratorHandler.Instance.OnInserting(entity, userConnection);
        entity.Save();
        foreach (EntitySchemaColumn column in schema.Columns)
        {
            object value = entity.GetColumnValue(column);
            if (value != null)
            {
                Console.WriteLine(column.Name + ": " + value);
            }
        }
        return 0;
    }
}
