using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Класс, отвечающий за титры в игре.
/// </summary>
public class CreditsController : MonoBehaviour
	{
		private enum CreditsType { MovingUpPage, SwapScreens }

		/// <summary>
		/// Название сцены, в которой продолжать играть после работы титров.
		/// </summary>
		public static string returnSceneName;

		/// <summary>
		/// Сцена, куда возвращаемся после работы этого оборудования.
		/// Чтобы можно было запустить номальную ролику из любой сцены.
		/// </summary>
		string _returnSceneName;

		[SerializeField]
		CreditsType _creditsType;

		// Секция настроек варианта концовки MovingUpPage:
		#region  MovingUpPage
		[SerializeField, Header("Moving Up Page")]
		Button _buttonClose;
		
		[SerializeField]
		float _lengthOfTextPlusScreenHeight = 1000;

		[SerializeField]
		float _logoDelta = 200;

		[SerializeField]
		Transform _textObject;

		[SerializeField]
		Transform _logoObject;

		//Скорость пролистывания текста.
		[SerializeField]
		float _moveSpeedPixelsInSecond = 100;
		#endregion

		// Секция настроек варианта концовки SwapScreens:
		#region SwapScreens
		[SerializeField, Header("Swap Screens")]
		Button _buttonSwapClose;

		//Время в секундах, которое будет уходить на появление и на исчезновение.
		[SerializeField] float _showAndHideTime = 0.7f;

		/// <summary>
		/// Seconds each screen stays fully visible between its fade in and fade out.
		/// </summary>
		[SerializeField] float _waitTime = 5;

		//Скриншоты, которые будут показываться по очереди.
		[SerializeField]
		CanvasGroup[] _screens;

		#endregion

		public void Start()
		{
			_buttonClose.onClick.AddListener(Close);
			_buttonSwapClose.onClick.AddListener(Close);

			// Copying and then clearing the static stops a stale return scene from being reused
			// later.
			_returnSceneName = returnSceneName;
			returnSceneName = null;

			// Скрываем автоматику и инвентарь на время демонстрации титров:
			if( InterfaceController.Instance != null )
			{
				InterfaceController.Instance.HideBbt();
				InterfaceController.Instance.SetInterfaceVisibleRequest(false);
			}

			// Делаем экранчики прозрачными:
			for(int i = 0; i < _screens.Length; i++)
				_screens[i].alpha = 0;

			// Читаем настройки из инспектора и запускаем соответствующую этому "концовку":
			if(_creditsType == CreditsType.SwapScreens)
			{
				StartCoroutine(SwapScreensCoroutine());
			}
			else
			{
				StartCoroutine(MovingUpPageCoroutine());
			}
		}

		// Метод, который сменяет экранчики через интервалы времени:
		IEnumerator SwapScreensCoroutine()
		{
			bool isWaitAnimation = false;

			for( int i = 0; i < _screens.Length; i++)
			{
				// Плавно делаем очередной экранчик видимым:
				isWaitAnimation = true;
				// The callback clears the flag only if the group still exists; if the group is
				// destroyed, the wait never ends.
				AnimateCanvasGroupAlpha(_screens[i], 0, 1, _showAndHideTime, ()=>isWaitAnimation=false);
				yield return new WaitWhile(()=>isWaitAnimation);

				// Ждём некоторое время:
				yield return new WaitForSeconds(_waitTime);

				// Плавно делаем очередной экранчик невидимым:
				isWaitAnimation = true;
				AnimateCanvasGroupAlpha(_screens[i], 1, 0, _showAndHideTime, ()=>isWaitAnimation=false);
				yield return new WaitWhile(()=>isWaitAnimation);
			}

			Close();
		}

		// Метод, который перелистывает страницу титров вверх:
		IEnumerator MovingUpPageCoroutine()
		{
			// Высота перелистывания:
			float height = 0;

			// Запоминаем начальные позиции текста и логотипа:
			Vector3 textPosition = default;
			if(_textObject != null)
				textPosition = _textObject.localPosition;

			Vector3 logoPosition = default;
			if(_logoObject != null)
				logoPosition = _logoObject.localPosition;

			//Запускаем процесс перелистывания страницы.
			while(height < _lengthOfTextPlusScreenHeight)
			{
				// The step depends on frame time, so the scroll speed does not depend on frame
				// rate.
				height += _moveSpeedPixelsInSecond * Time.deltaTime;
				if(_textObject != null)
					_textObject.localPosition = textPosition + new Vector3(0, height, 0);
				if(_logoObject != null)
					_logoObject.localPosition = logoPosition + new Vector3(0, (height - _logoDelta) < 0 ? 0 : height - _logoDelta, 0); // Тормозим логотип.
				yield return null;
			}

			Close();
		}

		// Метод, который плавно меняет по времени прозрачность экранчиков:
		void AnimateCanvasGroupAlpha(CanvasGroup canvasGroup, float fromValue, float toValue, float time, Action functionEnd)
		{
			StartCoroutine(AnimateCanvasGroupAlphaCoroutine(canvasGroup, fromValue, toValue, time, functionEnd));
		}

		IEnumerator AnimateCanvasGroupAlphaCoroutine(CanvasGroup canvasGroup, float fromValue, float toValue, float time, Action functionEnd)
		{
			canvasGroup.alpha = fromValue;
			// The rate is per second. For example, 0 to 1 over 0.7 s is about 1.43 per second; the
			// final value is set exactly afterwards.
			float changeSpeed = (toValue - fromValue) / time;
			while(time > 0)
			{
				// A destroyed group ends the coroutine without calling functionEnd.
				if(canvasGroup == null) yield break;
				canvasGroup.alpha += changeSpeed * Time.deltaTime;
				time -= Time.deltaTime;
				yield return null;
			}

			// Бывают ситуации, когда объект пропадает во время итераций while yield return null;
			if(canvasGroup != null)
			{
				canvasGroup.alpha = toValue;
				functionEnd?.Invoke();
			}
		}

		public void Close()
		{
			// A null return scene means the credits were opened with no return scene, so the
			// player goes back to the main menu.
			if(_returnSceneName == null)
			{
				OptionsScript.OnGoToMainMenu?.Invoke();
				SceneTransition.SwitchToScene("MainMenu");
			}
			else
			{
				if( InterfaceController.Instance != null )
				{
					// The interface is shown again because Start hid it.
					InterfaceController.Instance.SetInterfaceVisibleRequest(true, "inventoryPanel");
				}
				SceneTransition.SwitchToScene(_returnSceneName, null, true);
			}
		}
	}
