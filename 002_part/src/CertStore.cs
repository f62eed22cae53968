/*
 * Runs as a command-line tool whose first argument picks one operation: listing IIS sites and
 * bindings, adding or replacing HTTPS bindings, restarting a site, listing, exporting or importing
 * certificates in LocalMachine stores, copying a file, or opening and closing an IPC$ connection
 * to another machine. IIS work goes through a ServerManager opened for the local or a remote
 * machine, and the binding helpers take that manager and look the site up again by name before
 * each change. Replacing a binding first gets a certificate hash by thumbprint and finds the
 * binding's index. It then removes the binding and commits, then adds the new one and commits
 * again, with an optional site restart after. Results are printed to the console, many of them as
 * KMPSTATUS or KMPERROR tokens.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Security.Permissions;
using Microsoft.Web.Administration;

public class CertStore {
private string RESTART_SITE="RESTART_SITE";

/// <summary>
/// Main picks its branch by comparing args[0] against each command name in turn. Every branch sits
/// inside one try, so an exception that a branch does not catch itself is printed by the final
/// catch and Main still returns normally. Environment.Exit(1) is called only when an argument count
/// check fails, so that is the only path here that sets a non-zero exit code.
/// </summary>
public static void Main(String[] args)
    {
        try{
        
        if(args.Length==0){
            System.Console.WriteLine("Please enter valid arguments");
        }
        if(args[0].Equals("createConnection")){
        if(args.Length != 4)
        {
        System.Console.WriteLine("Please mention {MachineName} {UserName} {Password}");
         Environment.Exit(1);
        }

        UNCAccess nc = new UNCAccess();
        String machineName=args[1];
        String userName="";
        String domain="";
        string password=args[3];
           // A user given as DOMAIN\name is split at the backslash, so "CORP\admin" gives domain
           // "CORP" and user "admin"; a plain name leaves the domain empty.
           if (args[2].Contains("\\"))
           {
                 String[] name=args[2].Split('\\');
                 userName=name[1];
                 domain= name[0];
           }

           else
           {
               userName=args[2];
           }
        
        // It will just create an IPC$ connection. No share will be created
        bool loginStatus = nc.login(machineName + "\\IPC$", userName, domain,password);
        if(!loginStatus)
        {
                System.Console.WriteLine("ErroCode:"+nc.LastError);
                // Only error 1219 gets this extra line; every other code is reported by the
                // numeric line above alone.
                if (nc.LastError == 1219)
                {
                        System.Console.WriteLine("ErrorCode : Login Error");
                }
        }
        else{
            System.Console.WriteLine("Connection added");
        }
        }
        else if(args[0].Equals("listSiteNames")){
            String machineName="";
            // Without a machine argument the local machine name is used, so OpenRemote then
            // targets this computer.
            machineName=args.Length<2?System.Environment.MachineName:args[1];
            ServerManager sm=null;
            
            try
            {
                sm=ServerManager.OpenRemote(machineName);
                
                foreach (Site site in sm.Sites)
                {
                    System.Console.WriteLine(site.Name);

                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("KMPERROR:IIS_SERVER_CONNECTION_ERROR:"+ex);
            }
        }
        else if(args[0].Equals("listSitesInfo")){
            String machineName="";
            machineName=args.Length<2?System.Environment.MachineName:args[1];
            ServerManager sm=null;
            
            try
            {
                sm=ServerManager.OpenRemote(machineName);
                System.Console.WriteLine("Server Connected Successfully and count of sites is: " + sm.Sites.Count);
               
                // Each listBinding result already ends every line with a newline, so joining them
                // gives one tab-separated line per binding across all sites.
                String response="";
                foreach(Site site in sm.Sites){
                    String binding= listBinding(site,machineName);
                    response+=binding;
                }
                System.Console.WriteLine(response);
            }
            catch (Exception ex) {
                System.Console.WriteLine("IIS server cannot be connected: Error:" +ex);
            }
        }
        else if(args[0].Equals("addOrUpdateBinding")){
        String machineName="";  
        // Eight arguments are required, and an optional ninth turns on SNI only when it is exactly
        // "sni"; the flag becomes sslFlags 1 in addNewBind.
        if(args.Length < 8)
            {
                System.Console.WriteLine("Usage: addOrUpdateBinding <MachineName> <SiteName> <BindId> <StoreName> <ThumbPrint> <BindInfo> <Restart> <isSNIEnabled>");
                Environment.Exit(1);
            }

         machineName=args[1];
         // An empty machine argument falls back to the local machine name.
         machineName="".Equals(machineName)? System.Environment.MachineName:machineName;
            String siteName=args[2];
            String bindId=args[3];
            String storeName=args[4];
            String thumbPrint=args[5];
            String bindInfo=args[6];
            String isRestart=args[7];
            ServerManager sm=null;
            bool isSNI=false;
            
            sm=ServerManager.OpenRemote(machineName);
            Site currentSite=sm.Sites[siteName];
            // This branch has no try of its own, so exceptions from OpenRemote, the certificate
            // lookup or GetCertHash are printed by the outer catch in Main. The binding stores the
            // hash bytes, not the thumbprint text.
            byte[] certHash= getCertificateFromStore(machineName,storeName,thumbPrint).GetCertHash();
            // The index is the position of the first binding whose BindingInformation matches
            // bindInfo exactly, or -1 when none does; -1 selects the add path and any other value
            // selects remove-then-add.
            int index=getBindingIndex(currentSite,bindInfo);
            System.Console.WriteLine(" Index::"+index);

            if (args.Length == 9)
            {
                if (args[8].Equals("sni"))
                {
                    isSNI = true;
                }
            }
            if(index==-1){
                if(addNewBind(sm,siteName,true, bindInfo,storeName,certHash,isSNI))
                {
                    System.Console.WriteLine("Successfully added binding");
                // Only the literal "-restart" triggers a restart; any other value in that position
                // means no restart.
                if (isRestart != null && isRestart.Equals("-restart"))
                {
                        try
                        {
                                System.Console.WriteLine("Restarting site............");
                                restartSite(currentSite);
                                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS_RESTARTED="+bindInfo+"_SITENAME="+siteName);
                        }
                        catch(Exception ex)
                        {
                                // A failed restart still reports the binding as added, just
                                // without the RESTARTED suffix, so callers tell the two outcomes
                                // apart by the token.
                                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS="+bindInfo+"_SITENAME="+siteName);
                        }
                }
                else{
                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS="+bindInfo+"_SITENAME="+siteName);
                     }
                }else{
                        System.Console.WriteLine("KMPERROR:ADD_NEWBIND_ERROR_BINDINFO="+bindInfo+"_SITENAME="+siteName);
                }
                return;
            }
            else{
                // The removal is committed on its own before the add, so if the add then fails,
                // the site is left without the old binding and UPDATE_ERROR_UNABLETOADD is
                // printed.
                if(removeBind(sm,siteName,index)){
                    System.Console.WriteLine("Removed successfully.Adding again");
                    if(addNewBind(sm,siteName,true, bindInfo,storeName,certHash,isSNI)){
                if (isRestart != null && isRestart.Equals("-restart"))
                {
                        try
                        {
                                System.Console.WriteLine("Restarting............");
                                restartSite(currentSite);
                                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS_RESTARTED="+bindInfo+"_SITENAME="+siteName);
                        }
                        catch(Exception ex)
                        {
                                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS="+bindInfo+"_SITENAME="+siteName);
                        }
                }
                else{
                    // Without a restart a replacement reports UPDATE_BIND_SUCCESS, while a
                    // restarted replacement reports the ADD_NEWBIND tokens.
                    System.Console.WriteLine("KMPSTATUS:UPDATE_BIND_SUCCESS="+bindInfo+"_SITENAME="+siteName);
                }
                    }else{
                        System.Console.WriteLine("KMPERROR:UPDATE_ERROR_UNABLETOADD_BINDINFO="+bindInfo+"_SITENAME="+siteName);
                    }
                }else{
                        System.Console.WriteLine("KMPERROR:UPDATE_ERROR_BINDINFO="+bindInfo+"_SITENAME="+siteName);
                } 
            }
        }else if(args[0].Equals("addNewBinding")){
        String machineName="";  
        // Seven arguments are required, and an optional eighth equal to "sni" turns on SNI. Unlike
        // addOrUpdateBinding, the machine argument goes to OpenRemote as given, and no existing
        // binding is looked up, so this branch always attempts to append.
        if(args.Length < 7)
            {
                System.Console.WriteLine("Usage: addNewBinding <MachineName> <SiteName> <StoreName> <ThumbPrint> <BindInfo> <Restart> <isSNIEnabled>");
                Environment.Exit(1);
            }

         machineName=args[1];
            String siteName=args[2];
            String storeName=args[3];
            String thumbPrint=args[4];
            String bindInfo=args[5];
            String isRestart=args[6];
            bool isSNI=false;
            ServerManager sm=null;
            try
            {
            sm=ServerManager.OpenRemote(machineName);
            Site currentSite=sm.Sites[siteName];
            if (args.Length == 8)
            {
                    if (args[7].Equals("sni"))
                    {
                        isSNI = true;
                     }
            }

            byte[] certHash= getCertificateFromStore(machineName,storeName,thumbPrint).GetCertHash();
                if(addNewBind(sm,siteName,true, bindInfo,storeName,certHash,isSNI))
                {
                System.Console.WriteLine("Successfully added binding");
                if (isRestart != null && isRestart.Equals("-restart"))
                {
                        try
                        {
                                System.Console.WriteLine("Restarting............");
                                restartSite(currentSite);
                                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS_RESTARTED="+bindInfo+"_SITENAME="+siteName);
                        }
                        catch(Exception ex)
                        {
                                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS="+bindInfo+"_SITENAME="+siteName);
                        }
                }
                else{
                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS="+bindInfo+"_SITENAME="+siteName);
                     }
                }else{
                        System.Console.WriteLine("KMPERROR:ADD_NEWBIND_ERROR_BINDINFO="+bindInfo+"_SITENAME="+siteName);
                }
            return; 
            }
            catch(Exception e)
            {
                // Any exception from this branch, including a failed certificate lookup, is
                // printed here rather than by the outer catch.
                System.Console.WriteLine("Add Binding failed:"+e);
            }
        }else if(args[0].Equals("updateBinding")){
        String machineName="";  
        if(args.Length < 8)
            {
                System.Console.WriteLine("Usage: updateNewBinding <MachineName> <SiteName> <BindId> <StoreName> <ThumbPrint> <BindInfo> <Restart> <isSNIEnabled>");
                Environment.Exit(1);
            }

         machineName=args[1];
            String siteName=args[2];
            String bindId=args[3];
            String storeName=args[4];
            String thumbPrint=args[5];
            String bindInfo=args[6];
            String isRestart=args[7];
            bool isSNI=false;
            ServerManager sm=null;
            try
            {
            sm=ServerManager.OpenRemote(machineName);
            Site currentSite=sm.Sites[siteName];
            // A bindId of -1 asks for the index to be found by matching bindInfo; any other number
            // is used directly as a position in the site's binding list, e.g. 0 for the first
            // binding. A non-numeric bindId throws here and is printed by this branch's catch.
            int index=int.Parse(bindId);

            if(index==-1){
            index=getBindingIndex(currentSite,bindInfo);
            }  
            if (args.Length == 9)
            {
                 if(args[8].Equals("sni"))
                 {
                    isSNI = true;
                 }
            }
            
            System.Console.WriteLine("Values::"+currentSite.Bindings[index]);
            if(index!=-1 && currentSite.Bindings[index]!=null){

            // The replacement uses the new bindInfo, which may differ from the removed binding's
            // information, so this branch can move a certificate to a different address, port or
            // host.
            byte[] certHash= getCertificateFromStore(machineName,storeName,thumbPrint).GetCertHash();
            System.Console.WriteLine("Going to remcve the binding:"+currentSite.Bindings[index].BindingInformation);
                 if(removeBind(sm,siteName,index)){
                    System.Console.WriteLine("Removed successfully.Adding again");
                    if(addNewBind(sm,siteName,true, bindInfo,storeName,certHash,isSNI)){
                        if (isRestart != null && isRestart.Equals("-restart"))
                        {
                            try
                            {
                                System.Console.WriteLine("Restarting............");
                                restartSite(currentSite);
                                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS_RESTARTED="+bindInfo+"_SITENAME="+siteName);
                            }
                            catch(Exception ex)
                            {
                                System.Console.WriteLine("KMPSTATUS:ADD_NEWBIND_SUCCESS="+bindInfo+"_SITENAME="+siteName);
                            }
                        }
                        else{
                            System.Console.WriteLine("KMPSTATUS:UPDATE_BIND_SUCCESS="+bindInfo+"_SITENAME="+siteName);
                        }
                    }else{
                        System.Console.WriteLine("KMPERROR:UPDATE_ERROR_UNABLETOADD_BINDINFO="+bindInfo+"_SITENAME="+siteName);
                    }
                }else{
                        System.Console.WriteLine("KMPERROR:UPDATE_ERROR_UNABLETOREMOVE_BINDINFO="+bindInfo+"_SITENAME="+siteName);
                }         
            }else{
                    System.Console.WriteLine("KMPERROR:UPDATE_ERROR_BINDINFO="+bindInfo+"_SITENAME="+siteName);
        } 
            }
            catch(Exception e)
            {
            System.Console.WriteLine("Binding failed:"+e);
            }
        }else if(args[0].Equals("listBindings")){
            if(args.Length < 2)
            {
                System.Console.WriteLine("Usage: listBindings machineName siteName");
                Environment.Exit(1);
            }
            // With exactly two arguments, args[1] is a site on this machine; with three or more,
            // args[1] is the machine and args[2] the site, so "listBindings web01 Default" lists
            // site Default on machine web01.
            String machineName=(args.Length==2)? System.Environment.MachineName: args[1];  
         String siteName=(args.Length==2)? args[1]: args[2];  

            ServerManager sm=null;
            try
            {
               sm=ServerManager.OpenRemote(machineName);
               Site currentSite=sm.Sites[siteName];
                   String response="";
                    if(currentSite==null){
                        System.Console.WriteLine("Site not exists");
                    }
                    else{     
                        System.Console.WriteLine(listBinding(currentSite,machineName));
                        
                    }
               
            }
           catch(Exception ex)
            {
                System.Console.WriteLine("Error in connecting site" +ex);
            }
        }
    else if(args[0].Equals("restartSite")){
        String machineName="";  

        if(args.Length< 3)
            {
                System.Console.WriteLine("Usage: restartSite <MachineName> <SiteName>");
                Environment.Exit(1);
            }

         machineName=args[1];
            String siteName=args[2];
            ServerManager sm=null;
            
            try
            {
                // An unknown site name or a failing Stop or Start ends up in the catch below,
                // which prints it.
                sm=ServerManager.OpenRemote(machineName);
                Site currentSite=sm.Sites[siteName];
                restartSite(currentSite);
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("restarting Site failed:"+ex);
            }
        }
    else if(args[0].Equals("certificates")) {
         if(args.Length !=2)
             {
                 System.Console.WriteLine("Please mention {storeName}");
                 Environment.Exit(1);
             }
           String storeName=args[1];
           // The store name is resolved in LocalMachine on this computer, and OpenExistingOnly
           // makes an unknown name fail instead of creating an empty store.
           X509Store certStore = new X509Store(storeName, StoreLocation.LocalMachine);
     
         StorePermission sp = new StorePermission(PermissionState.Unrestricted);
           sp.Flags = StorePermissionFlags.OpenStore | StorePermissionFlags.EnumerateCertificates;
            // Asserts the open and enumerate store permissions under code access security, so
            // callers further up the stack are not checked for them.
            sp.Assert();

      certStore.Open(OpenFlags.OpenExistingOnly);

            Console.WriteLine("{0} Store Opened.", storeName);
      X509Certificate2Collection certCollection = certStore.Certificates;
      foreach (X509Certificate2 cert in certCollection){
       System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.AppendLine("-----BEGIN CERTIFICATE-----");
                // Each certificate is exported as DER bytes and printed as PEM, that is Base64
                // with a line break every 76 characters between BEGIN and END markers; an export
                // of type Cert never carries the private key.
                builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
                builder.AppendLine("-----END CERTIFICATE-----");
                Console.WriteLine(builder.ToString());
                    
      }
            certStore.Close();
    } else if(args[0].Equals("certificates_cn")) {
         if(args.Length<3)
             {
                 System.Console.WriteLine("Please mention {storeName} {commonname}");
                 Environment.Exit(1);
             }
           
           String storeName=args[1];
           String certName=args[2];
           X509Store certStore = new X509Store(storeName, StoreLocation.LocalMachine);
     
         StorePermission sp = new StorePermission(PermissionState.Unrestricted);
           sp.Flags = StorePermissionFlags.OpenStore | StorePermissionFlags.EnumerateCertificates;
            sp.Assert();

            certStore.Open(OpenFlags.OpenExistingOnly);

            Console.WriteLine("{0} Store Opened.", storeName);
           X509Certificate2Collection foundCerts = certStore.Certificates;

            X509Certificate2Collection certs;
            if (certName!=null)
            {
                 // This is a pre-filter by subject name. The loop below keeps only certificates
                 // whose simple name equals certName exactly, so a certificate is printed only
                 // when both tests pass.
                certs=foundCerts.Find(X509FindType.FindBySubjectName, certName, false);
            }else{
                certs=foundCerts;
            }

            foreach (X509Certificate2 cert in certs)
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // The simple name is usually the subject's common name, and Equals here is
                // case-sensitive. Find above matches substrings, so a search for "web" can return
                // a certificate named "web01", which this test then drops.
                if(cert.GetNameInfo(X509NameType.SimpleName, false).Equals(certName)){
                builder.AppendLine("-----BEGIN CERTIFICATE-----");
                builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
                builder.AppendLine("-----END CERTIFICATE-----");
                Console.WriteLine(builder.ToString());
                }
            }

            certStore.Close();
    } else if(args[0].Equals("storeList")) {
          String machineName="";
          // A wrong argument count only prints a reminder; the store list is still printed,
          // without a machine prefix.
          if(args.Length!=2)
               System.Console.WriteLine("Please mention {machineName}");
            else     
             machineName=args[1];
      
        // The BEGIN and END marker lines bracket the store list in the output.
        Console.WriteLine("---BEGIN KMP SERVICE---");
        // Every StoreName enum value is tried in this computer's LocalMachine location; the
        // machine name only prefixes each output line, e.g. "web01\My", and is never used to open
        // a remote store.
        foreach (StoreName name in (StoreName[])Enum.GetValues(typeof(StoreName)))
        {
                X509Store store = new X509Store(name, StoreLocation.LocalMachine);

                try
                {
                    store.Open(OpenFlags.OpenExistingOnly);
                    if (machineName.Equals(""))
                    {
                    Console.WriteLine("{0}", store.Name);

                    }else{
                    Console.WriteLine("{0}\\{1}", machineName,store.Name);

                    }

                    store.Close();
                }
                catch (CryptographicException)
                {
                    // Store not found - do nothing and continue enumeration.
                }
        }

      Console.WriteLine("---END KMP SERVICE---");
    }else if(args[0].Equals("addPFXCertificate")) {
           // Exactly five arguments are required: args[1] is the PFX path, args[2] its password
           // and args[3] the target store, which must already exist because of OpenExistingOnly.
           if(args.Length!=5)
             {
                 System.Console.WriteLine("Please mention {sourceFile} {password} {storeName} {rootStoreName}");
                 Environment.Exit(1);
             }
           String storeName=args[3];
           X509Store certStore = new X509Store(storeName, StoreLocation.LocalMachine);
     
           StorePermission sp = new StorePermission(PermissionState.Unrestricted);
           sp.Flags = StorePermissionFlags.OpenStore;
           sp.Assert();

           certStore.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

           // MachineKeySet puts the private key in the machine key container rather than the
           // user's, and PersistKeySet keeps it stored after this object and this process are
           // gone.
           X509Certificate2 cert = new X509Certificate2(args[1], args[2], X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
           
           certStore.Add(cert);
           certStore.Close();
           Console.WriteLine("Certificates successfully imported");
    }else if(args[0].Equals("addCertificate")) {
           if(args.Length!=3)
             {
                 System.Console.WriteLine("Please mention {storeName} {sourceFile}");
                 Environment.Exit(1);
             }
           String storeName=args[1];
           X509Store certStore = new X509Store(storeName, StoreLocation.LocalMachine);
     
           StorePermission sp = new StorePermission(PermissionState.Unrestricted);
           sp.Flags = StorePermissionFlags.OpenStore;
           sp.Assert();

           // Without OpenExistingOnly, opening with ReadWrite creates the named store if it does
           // not exist yet.
           certStore.Open(OpenFlags.ReadWrite);

           X509Certificate2 cert = new X509Certificate2(args[2]);
           
           certStore.Add(cert);
           certStore.Close();
           Console.WriteLine("Certificates successfully imported");
    }else if(args[0].Equals("copyFile")) {
           if(args.Length!=3)
             {
                 System.Console.WriteLine("Please mention {destinationFile} {sourceFile}");
                 Environment.Exit(1);
             }
           // The destination comes first in the arguments but second in File.Copy, and true
           // overwrites any existing destination file.
           System.IO.File.Copy(args[2], args[1],true);
           Console.WriteLine("File copied successfully");
    }else if(args[0].Equals("closeConnection")) {

        if(args.Length!=2)
        {
                System.Console.WriteLine("Please mention {machineName}");
                Environment.Exit(1);
        }

        // Removes the IPC$ connection that createConnection added, so the machine name must be
        // given the same way both times, e.g. "web01" in both gives "web01\IPC$".
        UNCAccess nc = new UNCAccess();
        String machineName=args[1];
        // Delete the IPC$ connection
        bool status = nc.NetUseDelete(machineName + "\\IPC$");
        if (status)
        {
                System.Console.WriteLine("Connection Closed");
        }
        else
        {
              System.Console.WriteLine("Failed to close connection");
        }
    }

        }catch(Exception e){
            Console.WriteLine(e);
        }
    }
    
   
    /**
    return {int index}{site}{protocol}{binding_info}{sslFlag}{CertificateHash}{friendlyName}
    **/
    private static
     string listBinding(Site site,String machineName){
        // Builds the output text for every binding of the site, one newline-terminated line per
        // binding. Only the certificate lookup below can throw out of this method, and the
        // caller's catch handles it.
        String response="";
        foreach (Binding binding in site.Bindings) {

                String responseBuffer="";
                // IndexOf gives the binding's position in the collection, the same position that
                // removeBind and a numeric updateBinding bindId refer to.
                int index=site.Bindings.IndexOf(binding);
                responseBuffer=index+"\t"+site.Name+"\t" + binding.Protocol + "\t" + binding.BindingInformation+"\t"+
                        binding.GetAttributeValue("sslFlags");
                if(binding.CertificateHash!=null)
                {
                // BitConverter writes uppercase hex pairs joined by hyphens, so bytes AB 01 become
                // "AB-01", and removing the hyphens gives "AB01", the thumbprint form
                // getCertificateFromStore searches for.
                String certificateHex = BitConverter.ToString(binding.CertificateHash).Replace("-", string.Empty);
                     // This field ends with a tab and the friendly name is prefixed by another, so
                     // lines with a certificate carry an empty field before the friendly name.
                     responseBuffer+="\t"+binding.CertificateStoreName+"\\"+certificateHex+"\t";
                    X509Certificate x509Cert = getCertificateFromStore(machineName,binding.CertificateStoreName, certificateHex);
                    // The lookup uses the target machine's store. A missing or duplicated
                    // thumbprint yields null and prints NO_CERT_FOUND. The result is wrapped in
                    // X509Certificate2 because only that type exposes FriendlyName.
                    String friendlyName = x509Cert != null ? new X509Certificate2(x509Cert).FriendlyName : "NO_CERT_FOUND"; 
                    responseBuffer+="\t"+friendlyName;
                }else{
                    responseBuffer+="\tNO_CERT_FOUND";
                }
                response+= responseBuffer+"\n";
        }
        return response;
    }
    private static
    int getBindingIndex(Site site,String bindInfo){
         // String == compares ordinally, so "*:443:Host" and "*:443:host" count as different
         // bindings; the first match wins, and -1 means none matched.
         int index=-1;
        foreach (Binding binding in site.Bindings) {
                    if(binding.BindingInformation==bindInfo){
                        index= site.Bindings.IndexOf(binding);
                        break;
                    }
        }
        return index;
    }

    private static
    bool removeBind(ServerManager serverManager,String siteName,int index){
        // The site is fetched again from the given ServerManager, and CommitChanges writes the
        // removal at once, so it stands even if a later add fails. Any exception, such as an index
        // out of range, is printed and turned into false.
        try{
        Site currentSite=serverManager.Sites[siteName];
        currentSite.Bindings.RemoveAt(index);
            serverManager.CommitChanges();
            System.Console.WriteLine("Removed Binding..");
            return true;
        }catch(Exception e){
            System.Console.WriteLine("!!!!!!!!!!!Exception in removing bind from index "+index);
            System.Console.WriteLine(e);
            return false;
        }
        
    }
    private static
    void restartSite(Site site){
         // Stop is followed at once by Start, and nothing here catches errors; the callers in Main
         // catch a failure and report the binding without the RESTARTED suffix.
         System.Console.WriteLine("Going to restart Site:"+site.Name);
        site.Stop();
        site.Start();
        System.Console.WriteLine("Site restarted Successfully");
    }
    private static
    bool addNewBind(ServerManager sm,String siteName,bool isHttps,String bindingInformation,String storeName,byte[] certHash,bool isSNI){
        // Every caller passes isHttps as true, so bindings made here are always https, with the
        // certificate hash and store name set. sslFlags is 1 for SNI and 0 otherwise. The binding
        // is committed immediately, and any exception from Add or CommitChanges is printed and
        // returned as false.
        try{
                System.Console.WriteLine("Going to add new binding to the site:"+siteName);
                Site currentSite=sm.Sites[siteName];
                Binding binding=currentSite.Bindings.CreateElement();
                binding.Protocol = isHttps ? "https" : "http";
                if(isHttps)
                {
                binding.CertificateHash = certHash;
                binding.CertificateStoreName = storeName;
                }
                binding.SetAttributeValue("sslFlags", isSNI ? 1 : 0);
                binding.BindingInformation = bindingInformation;
                currentSite.Bindings.Add(binding);
                sm.CommitChanges();
            return true;
        }catch (Exception e) {
                            System.Console.WriteLine("!!!!!!!!!!!Exception in adding new Binding");
            System.Console.WriteLine(e);
                        return false;
        }
    }      
/// <summary>
/// Opens the store named machineName\storeName in LocalMachine, which addresses that store on the
/// given machine, and searches it by thumbprint without filtering out expired or untrusted
/// certificates. Zero or several matches print a message and return null, and callers that call
/// GetCertHash on that result then throw. A failure to open the store is printed and rethrown, and
/// finally closes the store on every path.
/// </summary>
static X509Certificate getCertificateFromStore(string machineName, string storeName, string thumbprint)
{
            X509Store certStore = new X509Store(machineName+"\\"+storeName, StoreLocation.LocalMachine);
            try
            {
                    certStore.Open(OpenFlags.OpenExistingOnly);
                    X509CertificateCollection certList = certStore.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                    if (certList == null || certList.Count == 0)
                    {
                        System.Console.WriteLine("NO_CERTIFICATE_WITH_SELECTED_THUMBPRINT:"+thumbprint);
                        return null;
                    }
                    if (certList.Count > 1)
                    {
                        System.Console.WriteLine("DUPLICATE_CERTIFICATE_FOUND_WITH_SELECTED_THUMBPRINT");
                        return null;
                    }
                                
                        return certList[0];
            }
            catch(Exception e)
            {
                    System.Console.WriteLine("Couldnot open Store:"+ machineName+"\\"+storeName);
                    throw e; // to propogate to the caller
            }
            finally
            {
                    certStore.Close();
            }
}
}
