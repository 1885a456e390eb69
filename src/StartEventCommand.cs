/*
 * Unpersisted command that sends an event id to start that event and passes the server's response
 * to the callback supplied at construction.
 */
using System;
using UnityEngine;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using JetBrains.Annotations;
using raksha;

public class StartEventCommand : AbstractGameServiceRpc<StartEventReq, StartEventResp> {

	private string eventId;
	private Action<StartEventResp> responseHandler;

	public StartEventCommand(string eventId, Action<StartEventResp> responseHandler) {
		this.eventId = eventId;
		this.responseHandler = responseHandler;
	}

	public override RpcType RpcEnumType {
		get { return RpcType.StartEvent; }
	}
	
	protected override void PopulateRequest(StartEventReq request) {
		request.eventId = eventId;
	}

	/// <summary>
	/// A null callback makes this throw when the response arrives.
	/// </summary>
	protected override void HandleResponse(StartEventResp response) {
		responseHandler(response);
	}
}
