// Stand-in for the Karma MVC framework: presenters and controllers, the page request and the
// router that swaps presenter pages under a parent, keeping a history of visited pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Karma.Metadata;
using UnityEngine;
using Zenject;

namespace Karma.Metadata
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PresenterAttribute : Attribute
    {
        public PresenterAttribute(string path, string layout, ScreenOrientation orientation)
        {
            this.path = path;
            this.layout = layout;
            this.orientation = orientation;
        }

        public readonly string path;
        public readonly string layout;
        public readonly ScreenOrientation orientation;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ControllerAttribute : Attribute
    {
    }
}

namespace Karma
{
    public abstract class MVCPresenter : MonoBehaviour
    {
        public abstract void OnPresenterDestroy();
    }

    public interface IController
    {
    }

    public interface IRequest
    {
        Dictionary<string, object> parameters { get; }
    }

    public interface IRouter
    {
        void GoTo(string url, Dictionary<string, object> parameters = null, string layout = null, Action onDone = null, bool saveInHistory = true);
        void Back();
        void ClearHistory();
    }

    public class Request : IRequest
    {
        public Request(string path, Dictionary<string, object> parameters)
        {
            this.path = path;
            this.parameters = parameters ?? new Dictionary<string, object>();
        }

        public readonly string path;
        public Dictionary<string, object> parameters { get; private set; }
    }

    public class Router : IRouter
    {
        private const string TAG = "Karma.Router";
        private readonly DiContainer container;
        private readonly Transform pageParent;
        private readonly Stack<Request> history = new Stack<Request>();
        private Request current;
        private MVCPresenter currentPresenter;

        public Router(DiContainer container, Transform pageParent)
        {
            this.container = container;
            this.pageParent = pageParent;
            container.BindInstance<IRouter>(this);
        }

        public void GoTo(string url, Dictionary<string, object> parameters = null, string layout = null, Action onDone = null, bool saveInHistory = true)
        {
            var type = FindPresenterType(url);
            if (type == null)
            {
                Debug.LogError("No presenter for path " + url);
                return;
            }
            if (current != null && saveInHistory)
            {
                history.Push(current);
            }
            if (currentPresenter != null)
            {
                currentPresenter.OnPresenterDestroy();
                currentPresenter.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(currentPresenter.gameObject);
            }
            current = new Request(url, parameters);
            Screen.orientation = type.GetCustomAttribute<PresenterAttribute>().orientation;
            var page = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(url), pageParent);
            page.name = url;
            currentPresenter = (MVCPresenter)page.GetComponent(type);
            var pageContainer = container.CreateSubContainer();
            pageContainer.BindInstance<IRequest>(current);
            pageContainer.Inject(currentPresenter);
            if (onDone != null)
            {
                onDone();
            }
        }

        public void Back()
        {
            if (history.Count == 0)
            {
                Debug.LogWarning("Router history is empty.");
                return;
            }
            var previous = history.Pop();
            GoTo(previous.path, previous.parameters, null, null, false);
        }

        public void ClearHistory()
        {
            history.Clear();
        }

        private static Type FindPresenterType(string url)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => { var a = t.GetCustomAttribute<PresenterAttribute>(); return a != null && a.path == url; });
        }
    }
}
