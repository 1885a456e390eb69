/*
 * Unpersisted command that asks the server to start buying an in-app chest from a given store, and
 * passes the response to the callback supplied at construction.
 */
using System;
using UnityEngine;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using JetBrains.Annotations;
using raksha;

public class StartPurchaseCommand : AbstractGameServiceRpc<StartPurchaseReq, StartPurchaseResp> {

	private StoreType storeType;
	private string iapChestId;
	private Action<StartPurchaseResp> responseHandler;

	public StartPurchaseCommand(StoreType storeType, string iapChestId, Action<StartPurchaseResp> responseHandler) {
		this.storeType = storeType;
		this.iapChestId = iapChestId;
		this.responseHandler = responseHandler;
	}

	public override RpcType RpcEnumType {
		get { return RpcType.StartPurchase; }
	}
	
	protected override void PopulateRequest(StartPurchaseReq request) {
		request.storeType = storeType;
		// The chest id travels in the request's inAppPurchaseChestId field.
		request.inAppPurchaseChestId = iapChestId;
	}

	/// <summary>
	/// A null callback makes this throw when the response arrives.
	/// </summary>
	protected override void HandleResponse(StartPurchaseResp response) {
		responseHandler(response);
	}
}
