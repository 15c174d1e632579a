/*
 * Gathers item unlocks, private messages, stars, fan gains and an objectives snapshot into one
 * Batch, sends it as a single POST, then runs either all queued success callbacks or all queued
 * failure callbacks. Each queuing method is an iterator, so its body runs only once the returned
 * enumerator is advanced, and callers must run or yield it before Apply. ApplyInternal holds the
 * profile's sync block across the upload and the profile, inventory and fan updates.
 */
#pragma warning disable 0162
using Object = System.Object;

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BatchPost : PlayerInventoryInterface
{
	[Serializable]
	public class Batch
	{
		public int stars;
		public List<PlayerProfile.FansPostData> fans = new List<PlayerProfile.FansPostData>();
		public List<PlayerInventory.InventoryItemData> itemUnlocks = new List<PlayerInventory.InventoryItemData>();
		public List<GalvodorApiMessenger.Message> privateMessages = new List<GalvodorApiMessenger.Message>();
		public Match3Objectives.ObjectivesSaveData objectives;
		public bool setObjectives;
		public bool getInventory;
	}

	Batch batch = new Batch();
	List<Action> onSuccess = new List<Action>();
	List<Action> onFailure = new List<Action>();
	/// <summary>
	/// Sum of every AddFans amount; ApplyInternal calls PreAddFans and PostAddFans around the
	/// upload only when this is positive.
	/// </summary>
	long totalNewFans = 0;

	public IEnumerator UnlockItems(List<PlayerInventory.InventoryItemData> items, Action success, Action failure)
	{
		batch.itemUnlocks.AddRange(items);
		AddCallbacks(success, failure);
		yield break;
	}

	public IEnumerator AddPrivateMessage(GalvodorApiMessenger.Message message, Action<GalvodorApiMessenger.Message> success, Action failure)
	{
		batch.privateMessages.Add(message);
		Action cb = null;
		if (success != null)
		{
			// Wraps the one-argument callback in a closure over message so it fits the shared
			// parameterless success list.
			cb = delegate() {
				success(message);
			};
		}
		AddCallbacks(cb, failure);
		yield break;
	}

	public IEnumerator AddStars(int stars, Action success, Action failure)
	{
		this.batch.stars += stars;
		AddCallbacks(success, failure);
		yield break;
	}

	public IEnumerator AddFans(long newFans, string reason, Action success, Action failure)
	{
		batch.fans.Add(new PlayerProfile.FansPostData(newFans, reason));
		totalNewFans += newFans;
		batch.getInventory = true;
		AddCallbacks(success, failure);
		yield break;
	}

	public IEnumerator SetObjectives(Action success, Action failure)
	{
		batch.objectives = PlayerProfile.Instance.Objectives;
		batch.setObjectives = true;
		AddCallbacks(success, failure);
		yield break;
	}

	public void AddCallbacks(Action success, Action failure)
	{
		if (success != null)
		{
			onSuccess.Add(success);
		}
		if (failure != null)
		{
			onFailure.Add(failure);
		}
	}

	public IEnumerator Apply()
	{
		// getInventory is not tested because only AddFans sets it, and AddFans also adds a fans
		// entry.
		if (batch.stars == 0 && batch.fans.Count == 0 && batch.itemUnlocks.Count == 0 && batch.privateMessages.Count == 0 && ! batch.setObjectives)
		{
			yield break;
		}
		yield return BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(ApplyInternal());
	}

	IEnumerator ApplyInternal()
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(PlayerProfile.Instance.m_syncBlock, "BatchPost");

		PlayerProfile.PreAddFansState pre = null;
		if (0 < totalNewFans)
		{
			pre = PlayerProfile.Instance.PreAddFans(totalNewFans);
		}

		string data = JsonUtility.ToJson(batch);
		GalvodorApiOperation operation = GalvodorApiAdapter.Instance.Upload("POST", "/combi/" + PlayerProfile.Instance.Profile + "/post", data, PlayerProfile.Instance.Id, PlayerProfile.Instance.Secret, PlayerProfile.Instance.Profile);
		yield return GalvodorApiAdapter.Instance.WaitOnOperationRepeat(operation);
		bool failed = false;
		// A false result here, or a null or unsuccessful unlock response below, selects the
		// failure callbacks; when only the unlock response fails, UpdateProfile has already run.
		if (PlayerProfile.Instance.UpdateProfile(operation.DeserializeResponse<PlayerProfile.ProfileBlob>()))
		{
			PlayerInventory.UnlockResponseBlob resp = operation.DeserializeResponse<PlayerInventory.UnlockResponseBlob>();
			if (resp != null && resp.success)
			{
				yield return PlayerInventory.Instance.HandleUnlockItemsResponse(batch.itemUnlocks, resp);
				PlayerProfile.Instance.CacheCombiResponses(operation);
				if (0 < totalNewFans)
				{
					yield return PlayerProfile.Instance.PostAddFans(pre);
				}
			}
			else
			{
				failed = true;
			}
		}
		else
		{
			failed = true;
		}
		locker.Unlock();

		// Callbacks run after the lock is released, in the order they were queued.
		List<Action> cbs = (failed) ? onFailure : onSuccess;
		for (int j = 0; j < cbs.Count; ++j)
		{
			cbs[j]();
		}
	}

	public int GetQuantityOf(string itemId)
	{
		int quantity = PlayerInventory.Instance.GetQuantityOf(itemId);
		// Adds pending unlocks to the stored count, e.g. 3 in inventory plus queued entries of 2
		// and 1 for the same id gives 6.
		for (int j = 0; j < batch.itemUnlocks.Count; ++j)
		{
			if (batch.itemUnlocks[j].id == itemId)
			{
				quantity += batch.itemUnlocks[j].quantity;
			}
		}
		return quantity;
	}
}
