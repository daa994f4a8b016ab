// Stand-in for UniRx: the calls that the scripts make, handed on to R3 (whose Observable serves).
using System;
using R3;
using UnityEngine;
using UnityEngine.UI;

namespace UniRx
{
	public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

	public static class UniRxExtensions
	{
		/// <summary>Lets the first value through, then drops values for frameCount engine frames.</summary>
		public static Observable<T> ThrottleFirstFrame<T>(this Observable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
		{
			return ObservableExtensions.ThrottleFirstFrame(source, frameCount);
		}

		public static IDisposable Subscribe<T>(this Observable<T> source, Action<T> onNext, Action onCompleted)
		{
			return source.Subscribe(onNext, result =>
			{
				if (result.IsFailure) ObservableSystem.GetUnhandledExceptionHandler()(result.Exception);
				else onCompleted();
			});
		}

		/// <summary>Disposes the subscription when the component's object is destroyed.</summary>
		public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
		{
			if (component == null)
			{
				disposable.Dispose();
				return disposable;
			}
			var trigger = component.GetComponent<Triggers.ObservableDestroyTrigger>() ?? component.gameObject.AddComponent<Triggers.ObservableDestroyTrigger>();
			trigger.disposables.Add(disposable);
			return disposable;
		}

		public static Observable<Unit> OnClickAsObservable(this Button button)
		{
			return Observable.FromEvent(h => button.onClick.AddListener(h), h => button.onClick.RemoveListener(h));
		}
	}
}

namespace UniRx.Triggers
{
	using System.Collections.Generic;
	using UnityEngine.EventSystems;

	public class ObservableUpdateTrigger : MonoBehaviour
	{
		internal readonly Subject<Unit> update = new Subject<Unit>();

		private void Update() { update.OnNext(Unit.Default); }

		private void OnDestroy() { update.OnCompleted(); }
	}

	public class ObservablePointerClickTrigger : MonoBehaviour, IPointerClickHandler
	{
		internal readonly Subject<PointerEventData> click = new Subject<PointerEventData>();

		public void OnPointerClick(PointerEventData eventData) { click.OnNext(eventData); }

		private void OnDestroy() { click.OnCompleted(); }
	}

	public class ObservableDestroyTrigger : MonoBehaviour
	{
		internal readonly List<IDisposable> disposables = new List<IDisposable>();

		private void OnDestroy() { disposables.ForEach(d => d.Dispose()); }
	}

	public class ObservableStateMachineTrigger : StateMachineBehaviour
	{
		public class OnStateInfo
		{
			public AnimatorStateInfo StateInfo { get; internal set; }
		}

		private readonly Subject<OnStateInfo> stateUpdate = new Subject<OnStateInfo>();

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			stateUpdate.OnNext(new OnStateInfo { StateInfo = stateInfo });
		}

		public Observable<OnStateInfo> OnStateUpdateAsObservable() { return stateUpdate; }
	}

	public static class ObservableTriggerExtensions
	{
		/// <summary>Each Update of the component's object; completes when the object is destroyed.</summary>
		public static Observable<Unit> UpdateAsObservable(this Component component)
		{
			return (component.GetComponent<ObservableUpdateTrigger>() ?? component.gameObject.AddComponent<ObservableUpdateTrigger>()).update;
		}

		public static Observable<PointerEventData> OnPointerClickAsObservable(this Component component)
		{
			return (component.GetComponent<ObservablePointerClickTrigger>() ?? component.gameObject.AddComponent<ObservablePointerClickTrigger>()).click;
		}
	}
}
