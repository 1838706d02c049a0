/*
 * Implements IPostInstall with a class that declares no members.
 */
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.OS.Windows;

public class PostInstall : IPostInstall
{
}
