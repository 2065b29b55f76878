using System;
using System.Diagnostics;
using System.Net;
namespace RalriZo {
 /// <summary>
 /// Hands the launcher's network route to the game, which reads it once in IcePcNetworkRoute:
 /// ICE_NETWORK_ORIGIN is the scheme and authority of the account service, and
 /// ICE_NETWORK_PROXY_MODE is "direct" (ICE_NETWORK_PROXY empty) when the launcher reaches that
 /// service without a proxy, or "system-http" with the bare proxy URI the launcher uses for it.
 /// The game refuses any other shape, so a proxy it cannot use fails closed there.
 /// </summary>
 public static class GameNetworkRoute {
  public static void Apply(ProcessStartInfo info,string gameServiceUrl,IWebProxy proxy){
   Uri service=new Uri(gameServiceUrl), via=null;
   try{ if(proxy!=null && !proxy.IsBypassed(service)) via=proxy.GetProxy(service); }catch{ via=null; }
   // GetProxy returns the target itself when no proxy applies.
   if(via!=null && via==service) via=null;
   info.EnvironmentVariables["ICE_NETWORK_ORIGIN"]=service.GetLeftPart(UriPartial.Scheme)+service.Authority;
   info.EnvironmentVariables["ICE_NETWORK_PROXY_MODE"]=via==null?"direct":"system-http";
   // Authority leaves out any user info, so no proxy credential reaches the child's environment.
   info.EnvironmentVariables["ICE_NETWORK_PROXY"]=via==null?"":via.GetLeftPart(UriPartial.Scheme)+via.Authority+"/";
  }
 }
}
