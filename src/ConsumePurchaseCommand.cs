/*
 * Unpersisted command that sends a store purchase's store type, currency, local price, locale and
 * receipt JSON, and passes the response to the callback given at construction. It does not
 * implement IPersistedNetworkRequest. GameService therefore fills its header with the current
 * config versions, the current time and fresh analytics data.
 */
using System;
using UnityEngine;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using JetBrains.Annotations;
using raksha;

public class ConsumePurchaseCommand : AbstractGameServiceRpc<ConsumePurchaseReq, ConsumePurchaseResp> {

	private StoreType storeType;
	private string currencyCode;
	private string localPrice;
	private string storeLocale;
	private string receiptJson;
	private string sessionId;
	private long sessionStartTime;
	private string appVersion;
	private string appId;
	private Action<ConsumePurchaseResp> onReponse;

	public ConsumePurchaseCommand(StoreType storeType, string currencyCode, string localPrice, string storeLocale, string receiptJson, Action<ConsumePurchaseResp> onResponse) {
		this.storeType = storeType;
		this.currencyCode = currencyCode;
		this.localPrice = localPrice;
		this.storeLocale = storeLocale;
		this.receiptJson = receiptJson;
		this.onReponse = onResponse;
	}

	public override RpcType RpcEnumType {
		get { return RpcType.ConsumePurchase; }
	}
	
	protected override void PopulateRequest(ConsumePurchaseReq request) {
		request.storeType = storeType;
		request.currencyCode = currencyCode;
		request.localPrice = localPrice;
		request.receiptJson = receiptJson;
		request.storeLocale = storeLocale;
	}

	/// <summary>
	/// The callback is invoked with no null check, so constructing this command with a null
	/// callback makes the response throw.
	/// </summary>
	protected override void HandleResponse(ConsumePurchaseResp response) {
		onReponse(response);
	}
}
