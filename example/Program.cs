// Example host: loads the file manager module with the stand-ins under stubs/.
using Example;
using Example.Components;
using ValdeRa.ZalnoLor.FileManager.Blazor;
using ValdeRa.ZalnoLor.FileManager.InMemory;
using ValdeRa.ZalnoLor.Identity;
using ValdeRa.ZalnoLor.UI.Messages;
using ValdeRa.ZalnoLor.UI.Notifications;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddLocalization();
builder.Services.AddFileManagerBlazor();
builder.Services.AddInMemoryFileManagerBackend();
builder.Services.AddScoped<UiFeedbackLog>();
// Both interfaces resolve to the scope's one UiFeedbackLog, so notifications and messages land in
// the same log.
builder.Services.AddScoped<IUiNotificationService>(sp => sp.GetRequiredService<UiFeedbackLog>());
builder.Services.AddScoped<IUiMessageService>(sp => sp.GetRequiredService<UiFeedbackLog>());
builder.Services.AddLocalUserSignIn();
builder.Services.AddAuthorization(options => options.AddPolicy("FileManager.FileItems",
    policy => policy.RequireClaim(LocalUserSignIn.PermissionClaim, "FileManager.FileItems")));
builder.Services.AddCascadingAuthenticationState();

var app = builder.Build();
SeedData.Add(app.Services.GetRequiredService<InMemoryFileManagerStore>());

app.UseStaticFiles();
// Authentication runs before authorization so the policy sees the user's claims. Antiforgery must
// follow both.
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapInMemoryFileManagerFiles();
// Routable components in the module's assembly are found only when that assembly is added here.
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(FileManagerComponentBase).Assembly);

app.Run();
