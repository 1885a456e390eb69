using System;
using com.torvinex.pangolin.model;

/// <summary>
/// A part of PlayerProfile that keeps its own state and copies it from and to the saved
/// UserProfileTO. The profile disposes every component when it is replaced.
/// </summary>
public interface IProfileComponent : IDisposable
{
    void PopulateFromTO(UserProfileTO userProfile);

    void PopulateToTO(UserProfileTO userProfile);
}
