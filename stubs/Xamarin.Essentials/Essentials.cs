// Stand-in for the platform side of Xamarin.Essentials: only the members the app and its head
// call. Browser and Share print and record what they are given; permissions answer with a status
// a test can set.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }

    public static class Browser
    {
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(string uri)
        {
            Opened.Add(uri);
            Console.WriteLine($"[Browser] {uri}");
            return Task.CompletedTask;
        }
    }

    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath)
        {
        }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static List<string> Shared { get; } = new List<string>();

        public static Task RequestAsync(ShareFileRequest request)
        {
            Shared.Add(request.File.FullPath);
            Console.WriteLine($"[Share] {request.Title}: {request.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class BasePlatformPermission : BasePermission
        {
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
        }

        static readonly Dictionary<Type, PermissionStatus> statuses = new Dictionary<Type, PermissionStatus>();

        /// <summary>
        /// What the user has granted, and so the answer when the app asks; Granted unless set.
        /// </summary>
        public static void SetStatus<TPermission>(PermissionStatus status) where TPermission : BasePermission, new()
        {
            statuses[typeof(TPermission)] = status;
        }

        static PermissionStatus StatusOf<TPermission>()
        {
            return statuses.TryGetValue(typeof(TPermission), out var status) ? status : PermissionStatus.Granted;
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(StatusOf<TPermission>());

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(StatusOf<TPermission>());

        /// <summary>
        /// As Android: true once the user has denied the permission.
        /// </summary>
        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
            => StatusOf<TPermission>() == PermissionStatus.Denied;
    }
}
