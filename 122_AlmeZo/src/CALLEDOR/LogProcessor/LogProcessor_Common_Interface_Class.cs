/*
 * Declares the shared contracts, enums and delegates used across log processing. Commands
 * implement ICommand and receive ICommandArgs, which pairs the queue message with a parsed message
 * and an opaque State object. The commands in this document cast State to OneByOneCommandArgs.
 * Other types cover queue message handling, batch reader control, return codes and event
 * callbacks.
 */
using System;
using System.Messaging;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using AlmeZo.CALLEDOR.MCP;

namespace AlmeZo.CALLEDOR.LogProcessor
{
	public interface ICommand
	{
		void Execute(ICommandArgs args);
	}

	public interface ILogMetaHelper
	{
		void ReadLogMeta(LogSignature logSignature, object state);
        event OnCommandCreatedHandler OnCommandCreatedHandler;
	}

	public interface IMQMessageHandler
	{
		void HandleMessage(System.Messaging.Message msg, object state);
	}

	public interface IBatchHandlerFactory
	{
		IMQMessageHandler GetHandler(string msgLabel);
	}

	public interface ICommandArgs
	{
		System.Messaging.Message MQMessage { get; }
		AlmeZo.CALLEDOR.MCP.Message MCPMessage { get; set; }
		object State { get; }
	}

	public interface IFieldCommander
	{
		void Execute(AlmeZo.CALLEDOR.MCP.Message mcpMessage, DataRow dataRow);
	}

	public enum FieldDataType
	{
		String,
		Int32,
		UInt32,
		Int16,
		UInt16
	}

	public enum AddFieldCategory
	{
		/// <summary>
		/// Values start at 500001 and rise by one, so RecvTimeUTC is 500002 and CMGUID is 500008.
		/// </summary>
		RecvTimeLocal = 500001, // in unix time
		RecvTimeUTC,
		LocalTime, // in unix time
		LocalTimeZoneInMin,
		LocalDaylightSavingMin,
		NewTUID,
		NewGUID,
		CMGUID
	}

	public enum ByteOrder
	{
		NetworkOrder,
		HostOrder,
	}

	public enum FieldCommandCategory
	{
		String,
		Int16,
		Int32,
		Int64,
		UInt16,
		UInt32
	}

    /// <summary>
    /// Delegates for setting and reading the batch reader's running or stop state, and for deciding
    /// whether an error number should be retried.
    /// </summary>
    public delegate void MsmqReaderController(MQBatchReaderState readerState);
    public delegate MQBatchReaderState GetMsmqReaderState();
    public delegate bool NeedToRetry(int iErrNum);
    /// <summary>
    /// MQ Batch Reader State
    /// </summary>
    public enum MQBatchReaderState
    {
        /// <summary>
        /// run
        /// </summary>
        running = 0,
        /// <summary>
        /// stop
        /// </summary>
        stop = 1
    }

    public enum LogType
    {
        NonBatchLog,
        BatchLog
    }

    /// <summary>
    /// Success codes are zero or positive; failures and termination are negative.
    /// </summary>
    public enum RetCode
    {
        _Successed                    = 0,
        _Successed_NoNeedtoRun        = 1,
        _Successed_AndRun             = 2,
        _ConfigFileNotExist           = -1,
        _AbnormalDelayInSec           = -2,
        _AbnormalStatus               = -3,
        _AbnormalCmd                  = -4,

        _Terminated                   = -5,
    }

    public enum RegCmdType
    {
        _UNKNOWN = 0,
        REG = 1,
        UNREG = 2
    }
    //=== For MsmqReader.cs
	public delegate void DataSizeMeetThresholdDelegate(uint iSizeInByte);
	public delegate bool FlushToDestDelegate(List<RegBlob> list);

    // Threat Event Engine
    public enum JobStatusCode
    {
        Finished = -1,  // This code is defined in SJS module and used to check the deletion of a job
    }

    //=== Common delegate for Receiving message event
    public delegate void MessageReceiveHandler(Object sender, MessageReceiveHandlerArgs args);
    /// <summary>
    /// Reports a processed batch with its item count and a tick count.
    /// </summary>
    public delegate void BatchProcessedEventHandler(Object sender, int count, long ticks);
    public delegate void BatchEventHandler(Object sender, int count);
    public delegate void OnCommandCreatedHandler(Object state);
}
