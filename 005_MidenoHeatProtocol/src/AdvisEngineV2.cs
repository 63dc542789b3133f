/*
 * Defines the signature for status event handlers: a sender and StatusEventArgs.
 */
using Mideno.PRIVITIA.Protocol;

namespace Mideno.Heat.Protocol
{
  public delegate void StatusEventHandler(object sender, StatusEventArgs e);
}
