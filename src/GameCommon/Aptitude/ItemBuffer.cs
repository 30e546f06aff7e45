using System;
using System.Collections;
using System.Collections.Generic;
using GameMetricsApi;
using LitJson;
using UnityEngine;

namespace GameCommon.Aptitude {
	/// <summary>
	/// Serves a level's items one at a time: fetches them from the server in batches (prefetching the
	/// next batch near the end of the loaded ones) and submits answers in order in the background.
	/// A lost connection retries after the connection message; any other server error shows a
	/// support message and returns to the title screen.
	/// </summary>
	public class ItemBuffer<TItem, TAnswer> {
		private const int BATCH_SIZE = 5;
		private const int PREFETCH_MARGIN = 2;
		private const int API_CODE_ITEMS = 1031;
		private const int API_CODE_ANSWER = 1032;

		private readonly IAPI api;
		private readonly string levelId;
		private readonly ErrorShower showError;
		private readonly TitleScreenReturner returnToTitle;
		private readonly Func<IEnumerator, Coroutine> startCoroutine;
		private readonly IAptitudeItemFactory<TItem> factory;
		private readonly string supportEmail;
		private readonly Action startConnectivityChecks;

		private readonly Dictionary<int, TItem> items = new Dictionary<int, TItem>();
		private readonly Dictionary<int, int> itemIds = new Dictionary<int, int>();
		private readonly Queue<PendingAnswer> pendingAnswers = new Queue<PendingAnswer>();
		private int nextFetchIndex;
		private bool fetching;
		private bool submitting;
		private float startTime;
		private readonly float? resumeStartTime;

		public int itemNumber { get; private set; }
		public int totalItems { get; private set; }

		public TItem currentItem {
			get { return items[itemNumber]; }
		}

		public bool isLastItem {
			get { return itemNumber == totalItems - 1; }
		}

		public bool itemsCompleted {
			get { return itemNumber >= totalItems; }
		}

		public ItemBuffer(IAPI api, string levelId, ErrorShower showError, TitleScreenReturner returnToTitle,
			Func<IEnumerator, Coroutine> startCoroutine, IAptitudeItemFactory<TItem> factory, int startIndex, int totalItems,
			string supportEmail, Action startConnectivityChecks) {
			this.api = api;
			this.levelId = levelId;
			this.showError = showError;
			this.returnToTitle = returnToTitle;
			this.startCoroutine = startCoroutine;
			this.factory = factory;
			this.totalItems = totalItems;
			this.supportEmail = supportEmail;
			this.startConnectivityChecks = startConnectivityChecks;
			itemNumber = startIndex;
			nextFetchIndex = startIndex;
			// Read now, as the level reads its TimeLimit start, so both count from the same moment.
			var progress = SessionInfo.instance.GetLevelProgressInfo(levelId);
			resumeStartTime = progress != null ? progress.startTime : (float?)null;
		}

		#region Public coroutines

		/// <summary>
		/// Loads the first items; seconds elapsed are counted from when this finishes (the level
		/// starts its timer then).
		/// </summary>
		public IEnumerator Begin() {
			yield return startCoroutine(LoadCurrent());
			startTime = Time.realtimeSinceStartup;
		}

		/// <summary>
		/// Loads items from startIndex; seconds elapsed continue from the session's progress.
		/// </summary>
		public IEnumerator Resume() {
			startTime = resumeStartTime ?? Time.realtimeSinceStartup;
			yield return startCoroutine(LoadCurrent());
		}

		/// <summary>
		/// Queues the answer to the current item for submission; doesn't wait for it.
		/// </summary>
		public void Answer(TAnswer answer) {
			pendingAnswers.Enqueue(new PendingAnswer {
				itemId = itemIds[itemNumber], index = itemNumber, answer = Convert.ToInt32(answer),
				secondsElapsed = Time.realtimeSinceStartup - startTime
			});
			if (!submitting) {
				submitting = true;
				startCoroutine(SubmitPending());
			}
		}

		/// <summary>
		/// Moves to the next item, waiting for it to load if needed.
		/// </summary>
		public IEnumerator Advance() {
			itemNumber++;
			yield return startCoroutine(LoadCurrent());
		}

		/// <summary>
		/// Waits until every answer has been submitted.
		/// </summary>
		public IEnumerator End() {
			while (submitting) {
				yield return null;
			}
		}

		#endregion

		#region Loading and submitting

		private IEnumerator LoadCurrent() {
			if (itemsCompleted) {
				yield break;
			}
			while (fetching) {
				yield return null;
			}
			if (!items.ContainsKey(itemNumber)) {
				yield return startCoroutine(Fetch(itemNumber));
			}
			if (items.ContainsKey(itemNumber) && !fetching && nextFetchIndex < totalItems && nextFetchIndex - itemNumber <= PREFETCH_MARGIN) {
				startCoroutine(Fetch(nextFetchIndex));
			}
		}

		private IEnumerator Fetch(int start) {
			fetching = true;
			int count = Math.Min(BATCH_SIZE, totalItems - start);
			INetworkResponse response = null;
			bool ok = false;
			while (!ok) {
				response = api.GetAptitudeItems(levelId, start, count);
				yield return startCoroutine(Handle(response, API_CODE_ITEMS, "Getting aptitude items failed", result => { ok = result; }));
				if (!ok && response.httpStatusCode > 0) {
					fetching = false;
					yield break;
				}
			}
			JsonData list = response.serverResponse["items"];
			for (int i = 0; i < list.Count; i++) {
				items[start + i] = factory.Create(list[i]);
				itemIds[start + i] = (int)list[i]["id"];
			}
			nextFetchIndex = Math.Max(nextFetchIndex, start + list.Count);
			fetching = false;
		}

		private IEnumerator SubmitPending() {
			while (pendingAnswers.Count > 0) {
				PendingAnswer pending = pendingAnswers.Peek();
				INetworkResponse response = api.SubmitAptitudeAnswer(levelId, pending.itemId, pending.index, pending.answer, pending.secondsElapsed);
				bool ok = false;
				yield return startCoroutine(Handle(response, API_CODE_ANSWER, "Submitting aptitude answer failed", result => { ok = result; }));
				if (ok) {
					pendingAnswers.Dequeue();
				} else if (response.httpStatusCode > 0) {
					break;
				}
			}
			submitting = false;
		}

		/// <summary>
		/// Waits for the response and reports whether it succeeded. A lost connection starts the
		/// connectivity checks and shows the connection message (the caller retries); any other
		/// failure is logged, shown with the support email, and returns to the title screen.
		/// </summary>
		private IEnumerator Handle(INetworkResponse response, int successCode, string logMessage, Action<bool> onDone) {
			while (!response.isFinished) {
				yield return null;
			}
			if (response.httpStatusCode <= 0) {
				startConnectivityChecks();
				yield return startCoroutine(showError(I18n._("msg", "Please check your internet connection or try again later.")));
				onDone(false);
			} else if (!response.ok || MetricsApiUtils.GetApiCode(response) != successCode) {
				Debug.LogError(MetricsApiUtils.FormatLogError(logMessage, response));
				string code = MetricsApiUtils.FormatErrorCode(response);
				string message = string.IsNullOrEmpty(supportEmail)
					? string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), code)
					: string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), code, supportEmail);
				yield return startCoroutine(showError(message));
				yield return startCoroutine(returnToTitle());
				onDone(false);
			} else {
				onDone(true);
			}
		}

		#endregion

		private struct PendingAnswer {
			public int itemId;
			public int index;
			public int answer;
			public float secondsElapsed;
		}
	}
}
